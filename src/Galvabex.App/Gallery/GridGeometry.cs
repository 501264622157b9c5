/*
 * Lays out a number of items as a square-tile grid, optionally split into day sections, and
 * answers layout questions from that layout. The constructor does all the work once. It fixes
 * Columns and TileSize from the width, then walks the sections and fills parallel row and section
 * arrays with each one's first item, length and top offset. Every query afterwards only reads
 * those arrays, mostly through the binary searches in RowOf and RowAt. Since nothing is mutable, a
 * new width, count or set of days needs a new instance. ItemRange is half-open and carries item
 * indexes from VisibleRange but section indexes from VisibleSections.
 */
using System;

namespace Galvabex.App.Gallery;

// The gallery's square-tile grid: tile size and columns from the width,
// rows packed per day section, each section led by a header band.
// Pure maths, no UI: the gallery asks which items and sections lie near the
// viewport, which item sits under a point, and where keyboard travel lands.
using Galvabex.App.Theme;

/// <summary>
/// A tile in content coordinates, measured from the top of the scrollable content rather than the
/// viewport; Right and Bottom are the exclusive far edges.
/// </summary>
public readonly record struct TileRect(double X, double Y, double Size) : IEquatable<TileRect>
{
    public double X { get; init; } = X;
    public double Y { get; init; } = Y;
    public double Size { get; init; } = Size;

    public double Right => X + Size;
    public double Bottom => Y + Size;
}

/// <summary>
/// Half-open index range [First, Last); an empty range contains nothing and overlaps nothing, even
/// when its bounds fall inside the other range.
/// </summary>
public readonly record struct ItemRange(int First, int Last) : IEquatable<ItemRange>
{
    public int First { get; init; } = First;
    public int Last { get; init; } = Last;
    public int Count => Last - First;

    public bool Contains(int index) => index >= First && index < Last;

    public bool Overlaps(ItemRange other)
        => Count > 0 && other.Count > 0 && First < other.Last && other.First < Last;
}

public sealed class GridGeometry
{
    /// <summary>
    /// Fraction of the viewport height added both above and below it, so an 800-high viewport is
    /// widened by 400 at each edge.
    /// </summary>
    public const double OverscanScreens = 0.5; // up/down of the viewport, rounded up to rows

    private readonly double _gap;
    private readonly double _inset;

    // Rows, packed: row k spans items [_rowFirst[k], _rowFirst[k]+_rowLength[k]).
    // A day's last row is short, so rows are not at multiples of columns.
    private readonly int[] _rowFirst;
    /// <summary>
    /// Equals Columns except on a section's last row, where it is the remainder; for example, 7
    /// items over 6 columns give lengths 6 and 1.
    /// </summary>
    private readonly int[] _rowLength;
    /// <summary>
    /// Tops ascend strictly, one row pitch apart within a section plus a header band between
    /// sections, which is what lets RowAt binary-search them; _rowFirst likewise must ascend for
    /// RowOf, and empty days add no row, so no two rows share a first item.
    /// </summary>
    private readonly double[] _rowTop;
    /// <summary>
    /// Null for the single section used when no days are given.
    /// </summary>
    private readonly DateOnly?[] _sectionDay;
    /// <summary>
    /// Top of each section's header band; the section's first row starts HeaderHeight below it.
    /// </summary>
    private readonly double[] _sectionTop;
    /// <summary>
    /// SectionAt derives a section's item count from the next section's first item.
    /// </summary>
    private readonly int[] _sectionFirst;
    private readonly int[] _sectionRow;

    public GridGeometry(double availableWidth, int itemCount,
        double minTile = 96, double gap = 2,
        double inset = 4, DayIndex? days = null)
    {
        // minTile feeds the column division below, so it must be positive.
        ArgumentOutOfRangeException.ThrowIfNegative(itemCount);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(minTile);
        _gap = gap;
        _inset = inset;
        ItemCount = itemCount;

        var width = Math.Max(0, availableWidth - 2 * inset);
        // Example with width 600, inset 4, gap 2 and minTile 96: 592 is usable, floor(594 / 98)
        // gives 6 columns, and tiles are (592 − 5·2) / 6 = 97. Columns never drops below 1, so a
        // width used up by the insets still gets one column, with a tile size of 0.
        Columns = width <= 0 ? 1 : Math.Max(1, (int)((width + gap) / (minTile + gap)));
        TileSize = Columns == 0 ? 0 : Math.Max(0, (width - (Columns - 1) * gap) / Columns);

        // Headers take space only when a non-empty DayIndex is given; otherwise all items form one
        // headerless section.
        HeaderHeight = days is null || days.Days == 0 ? 0 : 40;

        var sections = days is null || days.Days == 0 ? 1 : days.Days;
        _sectionDay = new DateOnly?[sections];
        _sectionTop = new double[sections];
        _sectionFirst = new int[sections];
        _sectionRow = new int[sections];
        // The first pass only counts rows, rounding each section up, so the arrays are sized
        // exactly before the layout pass fills them.
        var rows = 0;
        for (var section = 0; section < sections; section++)
        {
            var count = SectionCountOf(days, section, itemCount);
            rows += Columns == 0 ? 0 : (count + Columns - 1) / Columns;
        }
        _rowFirst = new int[rows];
        _rowLength = new int[rows];
        _rowTop = new double[rows];
        // The second pass places each header and then its rows, advancing top by one pitch per
        // row. For sections of 7 and 3 items with 6 columns and tile 97: header at 4, rows at 44
        // and 143, next header at 242, and its row at 282.
        var top = inset;
        var at = 0;
        for (var section = 0; section < sections; section++)
        {
            var first = days is null || days.Days == 0 ? 0 : days.BoundaryAt(section).First;
            var count = SectionCountOf(days, section, itemCount);
            _sectionDay[section] = days is null || days.Days == 0 ? null : days.BoundaryAt(section).Day;
            _sectionFirst[section] = first;
            _sectionRow[section] = at;
            _sectionTop[section] = top;
            top += HeaderHeight;
            for (var offset = 0; offset < count; offset += Columns)
            {
                _rowFirst[at] = first + offset;
                _rowLength[at] = Math.Min(Columns, count - offset);
                _rowTop[at] = top;
                top += TileSize + gap;
                at++;
            }
        }
        Rows = rows;
        Sections = sections;
        // Drops the gap after the last row and adds the bottom inset, so the example above gives
        // 381 − 2 + 4 = 383.
        ContentHeight = rows == 0 ? 0 : top - gap + inset;
    }

    public int ItemCount { get; }
    public int Columns { get; }
    public double TileSize { get; }
    public int Rows { get; }
    public double ContentHeight { get; }
    public int Sections { get; }
    public double HeaderHeight { get; }

    private double RowPitch => TileSize + _gap;

    public readonly record struct Section(DateOnly? Day, double Y, double Height, int First, int Count) : IEquatable<Section>;

    /// <summary>
    /// Height is only the header band, not the section's rows. Count runs to the next section's
    /// first item, or to ItemCount for the last section.
    /// </summary>
    public Section SectionAt(int section)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(section);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(section, Sections);
        var next = section + 1 < Sections ? _sectionFirst[section + 1] : ItemCount;
        return new Section(_sectionDay[section], _sectionTop[section], HeaderHeight,
            _sectionFirst[section], next - _sectionFirst[section]);
    }

    /// <summary>
    /// Returns section indexes, not items, and is empty whenever there are no headers, so a grid
    /// without days reports nothing here even though it has one section.
    /// </summary>
    public ItemRange VisibleSections(double scrollTop, double viewportHeight)
    {
        if (Sections == 0 || viewportHeight <= 0 || HeaderHeight <= 0)
        {
            return new ItemRange(0, 0);
        }
        var overscan = viewportHeight * OverscanScreens;
        var top = scrollTop - overscan;
        var bottom = scrollTop + viewportHeight + overscan;
        var first = Sections;
        var last = -1;
        // Each section spans from its header top to the next section's top, and the last one to
        // ContentHeight. The scan keeps the lowest and highest sections overlapping the widened
        // window; scrollTop 1000 with viewport 800 tests against 600 to 2200.
        for (var position = 0; position < Sections; position++)
        {
            var sectionTop = _sectionTop[position];
            var end = position + 1 < Sections ? _sectionTop[position + 1] : ContentHeight;
            if (end >= top && sectionTop <= bottom)
            {
                first = Math.Min(first, position);
                last = Math.Max(last, position);
            }
        }
        return last < 0 ? new ItemRange(0, 0) : new ItemRange(first, last + 1);
    }

    /// <summary>
    /// Day of the last section whose header top is at or above scrollTop. A scrollTop above the
    /// first header, such as inside the top inset, still yields the first day, and without days the
    /// result is null.
    /// </summary>
    public DateOnly? DayAt(double scrollTop)
    {
        if (Sections == 0)
        {
            return null;
        }
        for (var position = Sections - 1; position >= 0; position--)
        {
            if (_sectionTop[position] <= scrollTop)
            {
                return _sectionDay[position];
            }
        }
        return _sectionDay[0];
    }

    private static int SectionCountOf(DayIndex? days, int section, int itemCount)
        => days is null || days.Days == 0 ? itemCount : days.CountOn(section);

    /// <summary>
    /// Positions a tile by its row's top and its column within that row, so the items after a short
    /// row start on a new line. With no rows it returns a tile at the inset corner.
    /// </summary>
    public TileRect RectOf(int index)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        if (Rows == 0)
        {
            return new TileRect(_inset, _inset, TileSize);
        }
        var row = RowOf(index);
        var col = index - _rowFirst[row];
        return new TileRect(_inset + col * (TileSize + _gap), _rowTop[row], TileSize);
    }

    private int RowOf(int index)
    {
        // Indexes past the end clamp to the last item. A search miss means the index lies inside a
        // row, and the insertion point minus one is that row: with row starts 0, 6 and 7, index 4
        // gives insertion point 1 and so row 0.
        var clamped = Math.Clamp(index, 0, Math.Max(0, ItemCount - 1));
        var at = Array.BinarySearch(_rowFirst, clamped);
        return at >= 0 ? at : Math.Max(0, ~at - 1);
    }

    private int RowAt(double y)
    {
        // Picks the row whose top is at or above y, clamped to the valid rows. A y above the first
        // row gives row 0, and a y in the gap or header below a row still gives that row, so
        // callers must check the tile's extent themselves.
        var at = Array.BinarySearch(_rowTop, y);
        return at >= 0 ? at : Math.Clamp(~at - 1, 0, Math.Max(0, Rows - 1));
    }

    public ItemRange VisibleRange(double scrollTop, double viewportHeight)
    {
        if (ItemCount == 0 || TileSize <= 0 || viewportHeight <= 0)
        {
            return new ItemRange(0, 0);
        }
        var overscan = viewportHeight * OverscanScreens;
        var first = RowAt(scrollTop - overscan);
        var last = RowAt(scrollTop + viewportHeight + overscan);
        if (last < first || Rows == 0)
        {
            return new ItemRange(0, 0);
        }
        // RowAt can return a row that ends before the window's top when the window starts in a gap
        // or header, so that row is skipped.
        if (_rowTop[first] + TileSize < scrollTop - overscan && first < last)
        {
            first++;
        }
        return new ItemRange(_rowFirst[first], Math.Min(ItemCount, _rowFirst[last] + _rowLength[last]));
    }

    /// <summary>
    /// Hit test in content coordinates that returns null over insets, headers, gaps and the empty
    /// end of a short row. With tile 97, gap 2 and inset 4, x = 102 gives local 98 in column 0,
    /// past the tile's edge and so in the gap; x = 103 gives column 1 at offset 0.
    /// </summary>
    public int? ItemAt(double x, double y)
    {
        if (ItemCount == 0 || TileSize <= 0)
        {
            return null;
        }
        var local = x - _inset;
        if (local < 0 || y < _inset || Rows == 0)
        {
            return null; // left of or above the grid
        }
        var column = (int)(local / (TileSize + _gap));
        // Past the last column lies the right inset or unfilled width.
        if (column >= Columns)
        {
            return null;
        }
        var row = RowAt(y);
        if (y < _rowTop[row] || y - _rowTop[row] > TileSize || local - column * (TileSize + _gap) > TileSize)
        {
            return null; // the spare gap below, or the inter-column gap between
        }
        return column >= _rowLength[row] ? null : _rowFirst[row] + column;
    }

    // Scroll just enough to bring tile `index` into the viewport; unchanged
    // when it is already wholly visible, so keyboard travel does not creep.
    public double ScrollToShow(int index, double scrollTop, double viewportHeight)
    {
        var rect = RectOf(index);
        // Scrolling up puts the tile's top one inset below the viewport's top, and scrolling down
        // puts its bottom one inset above the viewport's bottom. The top test runs first, so a
        // tile taller than the viewport is aligned by its top.
        if (rect.Y < scrollTop)
        {
            return Math.Max(0, rect.Y - _inset);
        }
        if (rect.Bottom > scrollTop + viewportHeight)
        {
            return Math.Max(0, rect.Bottom + _inset - viewportHeight);
        }
        return scrollTop;
    }


    // Keyboard travel across the grid; row moves stop at the first and last rows.
    public int Step(GridMove move, int from, int rowsPerPage)
    {
        // -1 means there is no item. Otherwise from is clamped first, so an out-of-range index
        // moves as if it were the nearest end.
        if (ItemCount == 0)
        {
            return -1;
        }
        var f = Math.Clamp(from, 0, ItemCount - 1);
        // Paging moves at least one row even when the caller passes zero or less.
        var rows = Math.Max(1, rowsPerPage);
        // Left and Right are handed to MediaStep.From with the item count, vertical moves keep the
        // column through ByRows, and any other move leaves the position as it is.
        return move switch
        {
            GridMove.Left => MediaStep.From(f, -1, ItemCount),
            GridMove.Right => MediaStep.From(f, +1, ItemCount),
            GridMove.Up => ByRows(f, -1),
            GridMove.Down => ByRows(f, +1),
            GridMove.PageUp => ByRows(f, -rows),
            GridMove.PageDown => ByRows(f, +rows),
            GridMove.First => 0,
            GridMove.Last => ItemCount - 1,
            _ => f,
        };
    }

    /// <summary>
    /// Clamping at the first and last rows means Up on the top row returns the same item. With rows
    /// of 6 and 1 items, moving down from item 4 lands on item 6.
    /// </summary>
    private int ByRows(int index, int by)
    {
        if (Rows == 0)
        {
            return Math.Max(0, Math.Min(index, ItemCount - 1));
        }
        var row = RowOf(index);
        var column = index - _rowFirst[row];
        var destination = Math.Clamp(row + by, 0, Rows - 1);
        // A shorter final row holds fewer columns; land on its last item rather than past it.
        return Math.Min(_rowFirst[destination] + Math.Min(column, _rowLength[destination] - 1), ItemCount - 1);
    }

    /// <summary>
    /// Counts the whole row pitches that fit, with a minimum of 1; a height of 800 with pitch 99
    /// gives 8.
    /// </summary>
    public int RowsPerPage(double viewportHeight)
        => !double.IsFinite(viewportHeight) || viewportHeight <= 0 || RowPitch <= 0
            ? 1
            : Math.Max(1, (int)(viewportHeight / RowPitch));

    // The first item of the row at scrollTop.
    public int FirstAt(double scrollTop)
    {
        if (ItemCount == 0)
        {
            return -1;
        }
        if (TileSize <= 0 || !double.IsFinite(scrollTop))
        {
            return 0;
        }
        if (Rows == 0)
        {
            return 0;
        }
        // RowAt picks the row whose top is at or above scrollTop, so a row partly scrolled off the
        // top still counts.
        return Math.Min(ItemCount - 1, _rowFirst[RowAt(scrollTop)]);
    }

    // Decode size for a tile: the smallest ladder size covering it at the
    // rasterisation scale, else the largest on the ladder.
    public static int DecodeSizeFor(double tileSize, double rasterizationScale = 1)
    {
        // Scales below 1 count as 1. The scan returns the first ladder entry at or above the
        // wanted size, which is the smallest only if the ladder ascends; a 97 tile at scale 1.5
        // wants 145.5.
        var wanted = tileSize * Math.Max(1, rasterizationScale);
        foreach (var size in Metrics.Grid.SizeLadder)
        {
            if (size >= wanted)
            {
                return size;
            }
        }
        return Metrics.Grid.SizeLadder[^1];
    }
}
