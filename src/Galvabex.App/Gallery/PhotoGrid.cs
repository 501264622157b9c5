using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Data.Model;
using Galvabex.Telegram;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.System;

namespace Galvabex.App.Gallery;

/// <summary>
/// The chat gallery as one surface, built to keep at 150 000 items what it has at 3 000.
/// </summary>
public sealed class PhotoGrid : Grid
{
    private const string TickGlyph = "\uE73E";

    private const string PartGlyph = "\uE738";

    private const int MiniThumbSize = 0;

    private readonly ScrollViewer _scroll;

    private readonly Canvas _surface;

    private readonly Dictionary<int, HandTile> _live = [];

    private readonly Stack<HandTile> _spare = [];

    private readonly Dictionary<int, DateHeader> _liveHeaders = [];

    private readonly Stack<DateHeader> _spareHeaders = [];

    private readonly Dictionary<int, MediaRow> _rows = [];

    private readonly DecodeScheduler _decodes = new(256);

    private readonly Selection _selection = new();

    private readonly Dictionary<int, HandCheck> _liveChecks = [];

    private readonly Stack<HandCheck> _spareChecks = [];

    private readonly TileCache<BitmapImage> _pictures = new(167772160L);

    private readonly Border _ring;

    private readonly Dictionary<string, int> _sharpened = new(StringComparer.Ordinal);

    private readonly HashSet<string> _undecodable = new(StringComparer.Ordinal);

    private Library? _library;

    private Func<MediaRow, int, CancellationToken, Task<string?>>? _previews;

    private CancellationTokenSource? _sharpening;

    private TileScale _scale;

    private GridGeometry _geometry = new(0, 0, 96, 2, 4, null);

    private DateOnly _today = DateOnly.FromDateTime(DateTime.Now);

    private ThemeMode _mode;

    private int _pressedIndex = -1;

    private int _downIndex = -1;

    private HandPanel _track = null!;

    private Border _thumb = null!;

    private Border _bubble = null!;

    private TextBlock _bubbleText = null!;

    private bool _dragging;

    private readonly List<int> _leaving = [];

    private readonly List<int> _leavingChecks = [];

    private bool _fetching;

    private int _windowStart = -1;

    private int _windowEnd = -1;

    private int _generation;

    private int _drainers;

    private VirtualKeyModifiers _pressedModifiers;

    private Point _pressedAt;

    private double _laidOutFor = -1;

    private DispatcherTimer? _holdTimer;

    private string? _downId;

    private bool _downWasChosen;

    private Point _downAt;

    private Pointer? _downPointer;

    private UIElement? _downOn;

    private int _focus = -1;

    private DragPaint? _painting;

    private Point _paintAt;

    private double _paintSpeed;

    private TimeSpan _paintFrame;

    private bool _paintScrolling;

    private int _paintedIndex = -1;

    private Border _autoMark;

    private bool _autoScrolling;

    private bool _autoScrollMoved;

    private Point _autoScrollFrom;

    private Point _autoScrollAt;

    private TimeSpan _autoScrollLast;

    private ScalarKeyFrameAnimation? _fade;

    private ItemRange _placed;

    private Point _pointer;

    private bool _pointerIn;

    /// <summary>Makes a grid.</summary>
    public PhotoGrid()
    {
        _surface = new Canvas
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
        };
        _ring = new Border
        {
            BorderThickness = new(3),
            BorderBrush = new SolidColorBrush(Palette.Accent),
            CornerRadius = new(4),
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed,
        };
        Canvas.SetZIndex(_ring, 1);
        _surface.Children.Add(_ring);

        _scroll = new ScrollViewer
        {
            Content = _surface,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            VerticalContentAlignment = VerticalAlignment.Top,
            HorizontalScrollMode = ScrollMode.Disabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
            ZoomMode = ZoomMode.Disabled,
            IsTabStop = false,
        };
        Children.Add(_scroll);
        IsTabStop = true;
        // The grid paints its own tiles and their ring, so the system focus line drawn
        // around the whole grid is never wanted here.
        UseSystemFocusVisuals = false;

        BuildScroller();

        _scroll.ViewChanged += (_, e) =>
        {
            // Only a settled view decodes: an intermediate ViewChanged, or any change while the
            // day scroller is dragged, places tiles with their placeholder colour alone.
            Refresh((e is null || !e.IsIntermediate) && !_dragging);
            ShowScroller();
        };
        _scroll.SizeChanged += (_, _) => Relayout();
        SizeChanged += (_, _) => Relayout();

        PreviewKeyDown += OnPreviewKeyDown;
        // A click into the surface takes the keyboard.
        AddHandler(PointerPressedEvent, new PointerEventHandler((_, _) => TakeKeyboard()), true);
    }

    /// <summary>Raised with the spine index of an activated item.</summary>
    public event EventHandler<int>? ItemInvoked;

    /// <summary>Raised when the selection changes.</summary>
    public event EventHandler? SelectionChanged;

    /// <summary>Raised when a menu is asked for on an item.</summary>
    public event EventHandler<GridMenuRequest>? MenuRequested;

    /// <summary>How many items are selected.</summary>
    public int SelectedCount => _selection.Count;

    /// <summary>Whether anything is selected.</summary>
    public bool HasSelection => !_selection.IsEmpty;

    /// <summary>
    /// The selected ids in the order they sit on screen.
    /// </summary>
    /// <returns>The ids.</returns>
    public IReadOnlyList<string> SelectedIds()
    {
        if (_library is null || _selection.IsEmpty)
        {
            return [];
        }
        var spine = _library.Spine.Id;
        var ids = new List<string>(_selection.Count);
        // The loop stops once every selected id has been found, so a small selection near the top
        // does not walk the whole spine.
        for (var i = 0; i < spine.Length && ids.Count < _selection.Count; i++)
        {
            if (_selection.Contains(spine[i]))
            {
                ids.Add(spine[i]);
            }
        }
        return ids;
    }

    /// <summary>Takes everything away.</summary>
    public void ClearSelection()
    {
        if (_selection.Clear(true))
        {
            AfterSelectionChanged();
        }
    }

    /// <summary>Selects every item.</summary>
    public void SelectAll()
    {
        if (_library is not null && _selection.Add(_library.Spine.Id))
        {
            AfterSelectionChanged();
        }
    }

    /// <summary>Selects the items on screen.</summary>
    /// <param name="count">How many.</param>
    public void SelectFirst(int count)
    {
        var library = _library;
        if (library is null || count <= 0)
        {
            return;
        }
        var take = Math.Min(count, library.Spine.Count);
        // The first count items of the spine are taken, and the anchor is put on the last of them
        // for a shift-click to extend from.
        if (take > 0 && _selection.Add(new ArraySegment<string>(library.Spine.Id, 0, take)))
        {
            _selection.AnchorAt(library.Spine.IdAt(take - 1));
            AfterSelectionChanged();
        }
    }

    /// <summary>Selects the item with its menu open on it.</summary>
    /// <param name="index">The index.</param>
    public void Select(int index)
    {
        var id = IdAt(index);
        if (id is not null && _selection.Add([id]))
        {
            _selection.AnchorAt(id);
            AfterSelectionChanged();
        }
    }

    /// <summary>The way an item's bytes are turned into the file the grid shows.</summary>
    public Func<MediaRow, int, CancellationToken, Task<string?>>? Previews
    {
        get => _previews;
        set
        {
            _previews = value;
            Sharpen();
        }
    }

    /// <summary>Lets go of whatever is in flight.</summary>
    public void Close()
    {
        var cts = _sharpening;
        if (cts is null)
        {
            return;
        }
        _sharpening = null;
        cts.Cancel();
        cts.Dispose();
    }

    /// <summary>
    /// Fills the grid with a library, decoding at the theme's number of pixels.
    /// </summary>
    /// <param name="library">The library.</param>
    /// <param name="mode">Which theme is painted.</param>
    public void Show(Library library, ThemeMode mode)
    {
        ArgumentNullException.ThrowIfNull(library);
        // The same library again leaves things where they were; another chat's would point
        // at the wrong bytes and keep its selection until it was touched.
        var reloaded = _library == library;
        // The same library keeps its cache and its focus; only picks whose ids have left the spine
        // are dropped.
        var selectionChanged = false;
        if (!reloaded)
        {
            // The decodes in the cache are another library's, and a file sharpened under
            // one id could be tried again under another.
            _sharpened.Clear();
            _pictures.Clear();
            _focus = -1;
            selectionChanged = _selection.Clear(true);
        }
        else if (!_selection.IsEmpty)
        {
            // One found gone is taken out, and reported, so the strip above stops
            // counting it.
            selectionChanged = _selection.Keep(library.Spine.Id);
        }
        _library = library;
        _mode = mode;
        _today = DateOnly.FromDateTime(DateTime.Now);
        // Older windows finishing afterwards must not write into the new library.
        _generation++;
        // The rows are rekeyed before the tiles are recycled and laid out again, so the first
        // Paint after it reads rows under the new spine's indices.
        Rekey(reloaded ? library.Spine.Id : null);
        // Forgetting the window makes the next Refresh read rows again rather than trusting the
        // old range.
        _windowStart = _windowEnd = -1;
        // Setting the laid-out width to -1 forces Relayout to build a new geometry even at the
        // same width.
        _laidOutFor = -1;
        Recycle([.. _live.Keys]);
        RecycleHeaders();
        RecycleChecks();
        Relayout();
        if (selectionChanged)
        {
            // Once the rest of the screen has followed it, which is why it comes last.
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Turns the headers away before they are moved again, so a parked one cannot
    /// end up painted a second time, or under another day, somewhere else.
    /// </summary>
    private void RecycleHeaders()
    {
        foreach (var (_, header) in _liveHeaders)
        {
            header.Visibility = Visibility.Collapsed;
            _spareHeaders.Push(header);
        }
        _liveHeaders.Clear();
    }

    /// <summary>Takes every tick away.</summary>
    private void RecycleChecks()
    {
        foreach (var (_, check) in _liveChecks)
        {
            check.Visibility = Visibility.Collapsed;
            _spareChecks.Push(check);
        }
        _liveChecks.Clear();
    }

    /// <summary>Follows a theme change.</summary>
    /// <param name="mode">The theme.</param>
    public void UseTheme(ThemeMode mode)
    {
        _mode = mode;
        var background = new SolidColorBrush(Palette.For(mode).TilePlaceholder);
        foreach (var tile in _live.Values)
        {
            tile.Background = background;
        }
        foreach (HandTile tile in _spare)
        {
            tile.Background = background;
        }
        _thumb.Background = new SolidColorBrush(Palette.For(mode).WindowSubTextFg);
        var labels = new SolidColorBrush(Palette.For(mode).WindowFg);
        foreach (var header in _liveHeaders.Values)
        {
            header.Label.Foreground = labels;
        }
        foreach (DateHeader header in _spareHeaders)
        {
            header.Label.Foreground = labels;
        }
        PaintChecks();
        PaintHeaders();
    }

    /// <summary>Follows a language change.</summary>
    public void Retext()
    {
        foreach (var (section, header) in _liveHeaders)
        {
            if (_geometry.SectionAt(section).Day is { } day)
            {
                header.Label.Text = DateHeadings.Label(day, _today);
            }
        }
        PaintChecks();
        PaintHeaders();
    }

    /// <summary>
    /// Fits a different number of tiles to the line, keeping the item at the top of the
    /// view where it is rather than flinging the scroll about.
    /// </summary>
    /// <param name="scale">The scale.</param>
    public void UseScale(TileScale scale)
    {
        if (_scale == scale)
        {
            return;
        }

        // Found first, in the geometry as it stood: laying out again throws it away, and
        // scrolling back once everything has moved would have it somewhere else.
        var anchor = _library is null ? 0 : _geometry.FirstAt(_scroll.VerticalOffset);
        // The width is reset so Relayout builds new geometry at the new scale even though the
        // width has not changed.
        _scale = scale;
        _laidOutFor = -1;
        Relayout();

        // An anchor of 0 is already at the top after laying out again, so no scroll is needed.
        if (_library is not null && anchor > 0)
        {
            ScrollTo(anchor);
        }
    }

    /// <summary>
    /// Scrolls the minimum needed to bring an item on screen.
    /// </summary>
    /// <param name="index">The item.</param>
    public void ScrollTo(int index)
    {
        if (_library is null || index < 0 || index >= _geometry.ItemCount)
        {
            return;
        }

        var offset = _geometry.ScrollToShow(index, _scroll.VerticalOffset, _scroll.ViewportHeight);
        // Moves of half a pixel or less are skipped, since they would only raise another
        // ViewChanged.
        if (Math.Abs(offset - _scroll.VerticalOffset) > 0.5)
        {
            _scroll.ChangeView(null, offset, null, disableAnimation: true);
        }
    }

    /// <summary>
    /// Hands the keyboard to the grid with an item in reach: the first one, or the one
    /// reached the last time.
    /// </summary>
    /// <param name="index">The item.</param>
    public void TakeFocus(int index)
    {
        if (_library is null || index < 0 || index >= _geometry.ItemCount)
        {
            TakeKeyboard();
            return;
        }

        MoveTo(index);
        Focus(FocusState.Programmatic);
    }

    /// <summary>Gives the keyboard back, after something behind it changed.</summary>
    public void TakeKeyboard()
    {
        if (_library is not null)
        {
            Focus(FocusState.Programmatic);
        }
    }

    /// <summary>
    /// Reads a key the way the grid does itself: a host opening an upload warning says
    /// yes with Enter and stops with Escape there, and the process has no global key
    /// hook, so without this the keys went nowhere.
    /// </summary>
    /// <param name="e">The key.</param>
    public void HandleKey(KeyRoutedEventArgs e) => OnPreviewKeyDown(this, e);

    /// <summary>The keyboard, in the surface itself.</summary>
    private void OnPreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        if (_library is null || _geometry.ItemCount == 0)
        {
            return;
        }

        var control = Held(VirtualKey.Control);

        if (e.Key == VirtualKey.Escape)
        {
            if (SelectionKeys.Escape(HasSelection) == EscapeInGrid.PassItOn)
            {
                return;
            }
            // Escape with something picked lets go of the pick.
            ClearSelection();
            e.Handled = true;
            return;
        }

        if (control && e.Key == VirtualKey.A)
        {
            SelectAll();
            e.Handled = true;
            return;
        }

        if (control && e.Key == VirtualKey.Space)
        {
            // Ctrl+Space toggles the focused item; with no ring yet it only brings the ring back.
            if (!Reveal() && IdAt(_focus) is { } id)
            {
                _selection.Toggle(id);
                AfterSelectionChanged();
            }
            e.Handled = true;
            return;
        }

        switch (KeyAliases.Arrow(e.Key, control, Held(VirtualKey.Menu)))
        {
            case VirtualKey.Left: Move(GridMove.Left); break;
            case VirtualKey.Right: Move(GridMove.Right); break;
            case VirtualKey.Up: Move(GridMove.Up); break;
            case VirtualKey.Down: Move(GridMove.Down); break;
            case VirtualKey.PageUp: Move(GridMove.PageUp); break;
            case VirtualKey.PageDown: Move(GridMove.PageDown); break;
            case VirtualKey.Home: Move(GridMove.First); break;
            case VirtualKey.End: Move(GridMove.Last); break;
            case VirtualKey.Enter or VirtualKey.Space:
                // Enter and Space open the focused item, unless the key was used to bring the ring
                // back.
                if (!Reveal() && _focus >= 0)
                {
                    ItemInvoked?.Invoke(this, _focus);
                }
                break;
            default: return;
        }
        e.Handled = true;
    }

    private void Move(GridMove move)
    {
        if (Reveal())
        {
            return;
        }
        // Pages move by as many rows as fit in the viewport.
        MoveTo(_geometry.Step(move, _focus, _geometry.RowsPerPage(_scroll.ViewportHeight)));
    }

    /// <summary>
    /// If there is no ring yet, the first key only finds it again where it was.
    /// </summary>
    private bool Reveal()
    {
        if (_focus >= 0 && _focus < _geometry.ItemCount)
        {
            return false;
        }
        // With no focus, the ring appears on the first item at the top of the view rather than
        // moving.
        MoveTo(_geometry.FirstAt(_scroll.VerticalOffset));
        return true;
    }

    /// <summary>Moves the ring and follows it with the scroll.</summary>
    /// <param name="index">The item.</param>
    private void MoveTo(int index)
    {
        if (index < 0 || index >= _geometry.ItemCount)
        {
            return;
        }
        _focus = index;
        ShowRing();
        ScrollTo(index);
    }

    private void ShowRing()
    {
        if (_focus < 0 || _focus >= _geometry.ItemCount || _geometry.TileSize <= 0)
        {
            _ring.Visibility = Visibility.Collapsed;
            return;
        }
        var of = _geometry.RectOf(_focus);
        _ring.Width = of.Size;
        _ring.Height = of.Size;
        Canvas.SetLeft(_ring, of.X);
        Canvas.SetTop(_ring, of.Y);
        _ring.Visibility = Visibility.Visible;
    }

    private void Relayout()
    {
        if (_library is null)
        {
            return;
        }
        // The content fills the viewport: a scrollbar that comes and goes under the
        // pointer moves the tiles out from under it.
        var width = _scroll.ViewportWidth > 0 ? _scroll.ViewportWidth : ActualWidth;
        // Widths within half a pixel of the last layout are treated as the same, so the scrollbar
        // or a rounding change does not rebuild every tile.
        if (width <= 0 || Math.Abs(width - _laidOutFor) < 0.5)
        {
            return;
        }
        _laidOutFor = width;
        _geometry = new GridGeometry(width, _library.Count, TileScales.MinTileFor(_scale), 2, 4, _library.Days);
        _surface.Width = width;
        _surface.Height = _geometry.ContentHeight;

        // Every tile, header and tick is given back before the new geometry places them, since
        // their old rectangles are no longer right.
        Recycle([.. _live.Keys]);
        RecycleHeaders();
        RecycleChecks();
        // An empty range clears the scheduler of every pending request made for the old tile size.
        _decodes.Trim(new(0, 0));
        ShowRing();
        Refresh(settled: true);
        ShowScroller();
    }

    private void Refresh(bool settled)
    {
        if (_library is null || _geometry.ItemCount == 0)
        {
            return;
        }

        // The scheduler is centred on the middle of the visible range, so the nearest previews are
        // fetched first.
        var range = _geometry.VisibleRange(_scroll.VerticalOffset, _scroll.ViewportHeight);
        _decodes.Recentre(range.First + range.Count / 2);

        // Whether this pass may decode depends on the settle state, the scroller drag and how far
        // the range moved since the last pass.
        var fill = ScrollPaint.Fills(settled, _dragging, _placed, range);
        _placed = range;

        // Indices are gathered first and recycled afterwards, since _live cannot be changed while
        // it is being enumerated.
        _leaving.Clear();
        foreach (var key in _live.Keys)
        {
            if (!range.Contains(key))
            {
                _leaving.Add(key);
            }
        }
        Recycle(_leaving);

        for (var i = range.First; i < range.Last; i++)
        {
            if (!_live.ContainsKey(i))
            {
                Place(i, fill);
            }
        }

        ShowHeaders();
        ShowChecks();

        // A tile shows the colour under its picture until the page has settled, so the
        // grid never decodes under fast travel.
        if (!fill)
        {
            return;
        }

        if (settled)
        {
            // Settling happens after moves the scroller could not see, such as a delete
            // or a download arriving under the visible tiles; painting asks the cache,
            // so a tile that already has its bytes pays only for a lookup.
            foreach (var (index, tile) in _live)
            {
                Paint(index, tile, cheap: false);
            }
        }

        EnsureWindow(range);
        Sharpen();
    }

    /// <summary>
    /// Brings a header on for every day in view, and takes off those that have left it,
    /// so there is never more than a viewport's worth of them.
    /// </summary>
    private void ShowHeaders()
    {
        if (_geometry.HeaderHeight <= 0)
        {
            return;
        }

        var visible = _geometry.VisibleSections(_scroll.VerticalOffset, _scroll.ViewportHeight);
        foreach (var section in _liveHeaders.Keys.Where(s => !visible.Contains(s)).ToArray())
        {
            if (_liveHeaders.Remove(section, out var header))
            {
                header.Visibility = Visibility.Collapsed;
                _spareHeaders.Push(header);
            }
        }

        for (var section = visible.First; section < visible.Last; section++)
        {
            if (_liveHeaders.ContainsKey(section))
            {
                continue;
            }
            var geometry = _geometry.SectionAt(section);
            if (geometry.Day is not { } day)
            {
                continue;
            }
            var header = _spareHeaders.Count > 0 ? _spareHeaders.Pop() : NewHeader();
            header.Section = section;
            header.Label.Text = DateHeadings.Label(day, _today);
            header.Visibility = Visibility.Visible;
            Canvas.SetLeft(header, 4);
            // The header sits at the bottom of its section, 29 pixels up from its end.
            Canvas.SetTop(header, geometry.Y + geometry.Height - 29);
            if (!_surface.Children.Contains(header))
            {
                _surface.Children.Add(header);
            }
            _liveHeaders[section] = header;
        }

        PaintHeaders();
    }

    /// <summary>
    /// Paints every header against the same selection the rows use, with its box shown
    /// while anything is picked or the day has picks of its own.
    /// </summary>
    private void PaintHeaders()
    {
        if (_liveHeaders.Count == 0)
        {
            return;
        }
        var palette = Palette.For(_mode);
        foreach (var (section, header) in _liveHeaders)
        {
            var ids = IdsOfSection(section);
            var fill = DaySelection.Fill(ids, _selection);
            // Shown only while something picked says the set is up for it, so a day with
            // nothing picked in it keeps its label aligned under the gutter.
            var shown = !_selection.IsEmpty || fill != DayFill.None;
            // A header's box, and its 28-pixel column, are shown while anything is picked
            // anywhere, so every day's label moves aside together.
            header.Box.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
            var width = shown ? 28d : 0;
            if (header.ColumnDefinitions[0].Width.Value != width)
            {
                header.ColumnDefinitions[0].Width = new(width);
            }
            if (shown)
            {
                PaintCheck(header.Box, fill, onPhoto: false, palette);
                Words(header.Box, DaySelection.TakesTheDay(fill) ? Text.SelectionSelectDay : Text.SelectionClearDay);
            }
        }
    }

    /// <summary>Builds the day scroller: a gutter the thumb sits in, and a pill that
    /// follows it while it is being dragged, riding just left of the track.</summary>
    private void BuildScroller()
    {
        _bubbleText = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 15,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Palette.Night.WindowFg),
        };
        _bubble = new Border
        {
            Background = new SolidColorBrush(Palette.MediaViewChip),
            CornerRadius = new(17),
            Padding = new(12, 6, 12, 6),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new(0, 0, 24, 0),
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed,
            Child = _bubbleText,
        };

        _thumb = new Border
        {
            Width = 4,
            CornerRadius = new(2),
            Background = new SolidColorBrush(Palette.For(_mode).WindowSubTextFg),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            IsHitTestVisible = false,
        };
        _track = new HandPanel
        {
            Width = 24,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Stretch,
            // A transparent colour catches pointer input: null would let it fall through.
            Background = new SolidColorBrush(Colors.Transparent),
            Visibility = Visibility.Collapsed,
            Children = { _thumb },
        };
        _track.PointerPressed += OnScrollerPressed;
        _track.PointerMoved += OnScrollerMoved;
        _track.PointerReleased += OnScrollerReleased;
        _track.PointerCaptureLost += (_, _) => EndScrollerDrag();

        _autoMark = new Border
        {
            Width = 28,
            Height = 28,
            CornerRadius = new(14),
            BorderThickness = new(3),
            BorderBrush = new SolidColorBrush(Palette.Night.WindowFg),
            Background = new SolidColorBrush(Palette.MediaViewChip),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed,
        };

        Children.Add(_track);
        Children.Add(_bubble);
        Children.Add(_autoMark);

        AddHandler(PointerPressedEvent, new PointerEventHandler(OnGridPressed), true);
        AddHandler(PointerMovedEvent, new PointerEventHandler(OnGridMoved), true);
        AddHandler(PointerReleasedEvent, new PointerEventHandler(OnGridReleased), true);
        AddHandler(PointerExitedEvent, new PointerEventHandler(OnGridExited), true);
        PointerCaptureLost += (_, _) =>
        {
            _holdTimer?.Stop();
            _pressedIndex = -1;
            StopAutoScroll();
            EndPaint();
        };
    }

    /// <summary>Starts the hold for whichever tile went down.</summary>
    /// <param name="index">The tile.</param>
    /// <param name="at">The pointer.</param>
    private void ArmLongPress(int index, Point at)
    {
        _pressedIndex = index;
        _pressedAt = at;
        _holdTimer ??= new DispatcherTimer();
        _holdTimer.Stop();
        _holdTimer.Interval = LongPress.Hold;
        _holdTimer.Tick -= OnHeld;
        _holdTimer.Tick += OnHeld;
        _holdTimer.Start();
    }

    /// <summary>The hold has been there long enough.</summary>
    private void OnHeld(object? sender, object e)
    {
        _holdTimer?.Stop();
        if (_pressedIndex < 0 || IdAt(_pressedIndex) is not { } id)
        {
            return;
        }
        MoveTo(_pressedIndex);
        // Picking up the item under the press starts a line of paint; otherwise the
        // hold toggles that one item.
        if (_painting is null && _downPointer is { } down && StringComparer.Ordinal.Equals(_downId, id))
        {
            BeginPaint(down);
        }
        else
        {
            _selection.Toggle(id);
            _selection.AnchorAt(id);
            AfterSelectionChanged();
        }
        _pressedIndex = -1;
    }

    /// <summary>Remembers what the pointer came down on, so the move that confirms a
    /// hold has something to read it against.</summary>
    private void Down(int index, PointerRoutedEventArgs e, UIElement? on)
    {
        _downIndex = index;
        _downId = IdAt(index);
        // Whether the item was picked when pressed decides the state the whole line gives every
        // item it crosses.
        _downWasChosen = _selection.Contains(_downId);
        _downAt = e.GetCurrentPoint(this).Position;
        _downPointer = e.Pointer;
        _downOn = on;
    }

    /// <summary>
    /// Starts a line of paint from the item the pointer came down on, which takes the
    /// state the rest of the line is being given.
    /// </summary>
    private void BeginPaint(Pointer pointer)
    {
        if (_downId is not { } id)
        {
            return;
        }
        _holdTimer?.Stop();
        _pressedIndex = -1;
        _painting = new(id, _downWasChosen);
        _paintAt = _downAt;
        _paintedIndex = _downIndex;
        Paint(_painting.Start);
        // A touch drag would otherwise be claimed by the ScrollViewer's own pan.
        if (pointer.PointerDeviceType == PointerDeviceType.Touch)
        {
            // Cancelled on the element pressed, so the ScrollViewer lets go of the touch before
            // the grid captures it.
            _downOn?.CancelDirectManipulations();
        }
        CapturePointer(pointer);
    }

    /// <summary>Reads a move as the rest of the hold's confirmation, or as the line
    /// going on from it.</summary>
    /// <param name="e">The move.</param>
    private void DragMoved(PointerRoutedEventArgs e)
    {
        var point = e.GetCurrentPoint(this);
        if (_painting is null)
        {
            if (!point.Properties.IsLeftButtonPressed)
            {
                // A release that arrived somewhere the grid does not hear goes with the
                // press it was the end of; it is not a pick-up waiting to happen later.
                _downIndex = -1;
                _downId = null;
                return;
            }
            // Touch starts a line only through the hold; a mouse starts it as soon as the pointer
            // leaves the press's slop.
            if (e.Pointer.PointerDeviceType == PointerDeviceType.Touch ||
                !LongPress.Escaped(_downAt.X, _downAt.Y, point.Position.X, point.Position.Y))
            {
                return;
            }
            BeginPaint(e.Pointer);
        }
        PaintTo(point.Position);
        SteerPaint(point.Position.Y);
    }

    /// <summary>Acts for one item the line crossed.</summary>
    /// <param name="step">What to do.</param>
    private void Paint(PaintStep step)
    {
        var changed = step.Chosen
            ? _selection.Add([step.Id])
            : _selection.Remove([step.Id]);
        if (changed)
        {
            AfterSelectionChanged();
        }
    }

    /// <summary>
    /// Extends the line to the pointer through every item it passed on the way, not
    /// only the one under it when the event arrived: a sample every so often lays a
    /// line of paint with holes in it.
    /// </summary>
    /// <param name="to">The pointer.</param>
    private void PaintTo(Point to)
    {
        var from = _paintAt;
        _paintAt = to;
        // Samples gives the number of points between the last position and this one; the loop
        // starts at 1 because the starting point was painted by the previous move.
        var steps = DragPaint.Samples(from.X, from.Y, to.X, to.Y);
        for (var i = 1; i <= steps; i++)
        {
            var through = (double)i / steps;
            PaintAt(from.X + (to.X - from.X) * through, from.Y + (to.Y - from.Y) * through);
        }
    }

    /// <summary>Paints the item under a point on the surface.</summary>
    /// <param name="x">The surface's x.</param>
    /// <param name="y">The surface's y, up to its height.</param>
    private void PaintAt(double x, double y)
    {
        var painting = _painting;
        if (painting is null)
        {
            return;
        }
        // A point past an edge is still that edge's item.
        var up = Math.Clamp(y, 0d, Math.Max(0d, _scroll.ViewportHeight - 1));
        if (_geometry.ItemAt(x, up + _scroll.VerticalOffset) is not { } index ||
            IdAt(index) is not { } id)
        {
            return;
        }
        // Over returns null for an item the line has already given its state, so each item is
        // painted once per line.
        if (painting.Over(id, _selection.Contains(id)) is not { } step)
        {
            return;
        }
        _paintedIndex = index;
        Paint(step);
    }

    /// <summary>Steers the paint's own scroll: while the grid holds the pointer the
    /// ScrollViewer's pan is shut out, so the grid scrolls itself when the pointer
    /// nears an edge.</summary>
    /// <param name="y">The pointer's y within the grid.</param>
    private void SteerPaint(double y)
    {
        _paintSpeed = DragPaint.ScrollSpeed(y, _scroll.ViewportHeight);
        if (_paintSpeed == 0)
        {
            StopPaintScroll();
            return;
        }
        if (!_paintScrolling)
        {
            _paintScrolling = true;
            _paintFrame = TimeSpan.Zero;
            CompositionTarget.Rendering += OnPaintFrame;
        }
    }

    /// <summary>Moves the view for the time since the last frame, and paints what the
    /// pointer is now over: the stationary pointer produces no move events, but the
    /// items have moved under it.</summary>
    /// <param name="sender">The source.</param>
    /// <param name="e">The frame.</param>
    private void OnPaintFrame(object? sender, object e)
    {
        if (_painting is null || _paintSpeed == 0)
        {
            StopPaintScroll();
            return;
        }
        var time = e is RenderingEventArgs frame ? frame.RenderingTime : _paintFrame;
        // The first frame has no previous time and moves nothing; later gaps are capped at 50 ms
        // so a stall does not fling the view.
        var elapsed = _paintFrame == TimeSpan.Zero ? 0 : Math.Min((time - _paintFrame).TotalMilliseconds, 50);
        _paintFrame = time;
        if (elapsed <= 0)
        {
            return;
        }
        // Clamped to the scrollable range: 0 to the content height less the viewport, or 0 when
        // the content is shorter than the view.
        var offset = Math.Clamp(_scroll.VerticalOffset + _paintSpeed * elapsed, 0d,
            Math.Max(0d, _geometry.ContentHeight - _scroll.ViewportHeight));
        if (Math.Abs(offset - _scroll.VerticalOffset) < 0.5)
        {
            return;
        }
        _scroll.ChangeView(null, offset, null, disableAnimation: true);
        // The items have moved under a pointer that has not.
        PaintAt(_paintAt.X, _paintAt.Y);
    }

    /// <summary>Stops the paint's own scrolling, and lets the grid settle what it held
    /// back while it moved.</summary>
    private void StopPaintScroll()
    {
        _paintSpeed = 0;
        if (!_paintScrolling)
        {
            return;
        }
        _paintScrolling = false;
        CompositionTarget.Rendering -= OnPaintFrame;
        Refresh(settled: true);
    }

    /// <summary>Ends a touch of paint.</summary>
    private void EndPaint()
    {
        _downIndex = -1;
        _downId = null;
        _downPointer = null;
        _downOn = null;
        if (_painting is null)
        {
            return;
        }
        _painting = null;
        StopPaintScroll();
        ReleasePointerCaptures();
        // The anchor and ring end on the last item the line crossed, so a following shift-click
        // extends from there.
        if (IdAt(_paintedIndex) is { } on)
        {
            _selection.AnchorAt(on);
            MoveTo(_paintedIndex);
        }
        _paintedIndex = -1;
    }

    /// <summary>
    /// Stops the pending hold and, if it was still pending, treats the press as a
    /// plain click.
    /// </summary>
    private void DisarmLongPress()
    {
        _holdTimer?.Stop();
        if (_pressedIndex < 0)
        {
            return;
        }
        // The pending index is cleared before Click, so a second release cannot click the same
        // press twice.
        var index = _pressedIndex;
        var modifiers = _pressedModifiers;
        _pressedIndex = -1;
        Click(index, modifiers);
    }

    /// <summary>
    /// A middle press anywhere in the grid starts automatic scrolling, in the manner
    /// of browsers: the pointer's distance from where it came down sets the pace, and
    /// any button stops it.
    /// </summary>
    private void OnGridPressed(object sender, PointerRoutedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        var point = e.GetCurrentPoint(this);
        // Any button ends autoscrolling, as it does in browsers.
        if (_autoScrolling)
        {
            // Any press while scrolling ends it and is swallowed, so it does not also select or
            // open a tile.
            StopAutoScroll();
            e.Handled = true;
            return;
        }
        if (!point.Properties.IsMiddleButtonPressed)
        {
            return;
        }

        _autoScrolling = true;
        _autoScrollMoved = false;
        _autoScrollFrom = point.Position;
        _autoScrollAt = point.Position;
        _autoScrollLast = TimeSpan.Zero;
        // Centred on where the press came down: the pace measures from that point.
        Canvas.SetLeft(_autoMark, 0);
        // Half of the 28-pixel mark is taken off each side, so its centre sits on the press.
        _autoMark.Margin = new(_autoScrollFrom.X - 14, _autoScrollFrom.Y - 14, 0, 0);
        _autoMark.Visibility = Visibility.Visible;
        CapturePointer(e.Pointer);
        CompositionTarget.Rendering += OnAutoScrollFrame;
        e.Handled = true;
    }

    /// <summary>
    /// Follows the pointer: the hovered item, a line of paint, and the pace of an
    /// automatic scroll.
    /// </summary>
    private void OnGridMoved(object sender, PointerRoutedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        var over = HoveredItem();
        var onSection = HoveredSection();
        _pointer = e.GetCurrentPoint(this).Position;
        _pointerIn = true;
        // The hovered item is compared before and after the pointer is stored, so the ticks are
        // redrawn only when the pointer crosses into another tile.
        if (HoveredItem() != over)
        {
            ShowChecks();
        }
        if (HoveredSection() != onSection)
        {
            PaintHeaders();
        }
        if (_painting is not null || _downIndex >= 0)
        {
            DragMoved(e);
        }
        // A pointer that has wandered off the pressed tile ends its hold, scrolling or not.
        var current = e.GetCurrentPoint(this).Position;
        if (_pressedIndex >= 0 && LongPress.Escaped(_pressedAt.X, _pressedAt.Y, current.X, current.Y))
        {
            _holdTimer?.Stop();
            _pressedIndex = -1;
        }
        if (!_autoScrolling)
        {
            return;
        }
        // The pace is the pointer's distance from where the press came down; the frame
        // loop reads it, so only the latest position is needed here.
        _autoScrollAt = current;
        // A move of more than 16 pixels makes this a drag, so the release ends the scroll; a plain
        // middle click keeps it running until the next press.
        if (Math.Abs(_autoScrollAt.Y - _autoScrollFrom.Y) > 16)
        {
            _autoScrollMoved = true;
        }
    }

    /// <summary>
    /// Ends whatever that release ended: a hold, a paint, and an automatic scroll the
    /// pointer dragged.
    /// </summary>
    private void OnGridReleased(object sender, PointerRoutedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        // The release first finishes a pending hold as a click, then ends any line of paint.
        DisarmLongPress();
        EndPaint();
        if (_autoScrolling && _autoScrollMoved)
        {
            StopAutoScroll();
            e.Handled = true;
        }
    }

    /// <summary>One frame of the automatic scroll.</summary>
    private void OnAutoScrollFrame(object? sender, object e)
    {
        if (!_autoScrolling)
        {
            return;
        }
        var time = e is RenderingEventArgs frame ? frame.RenderingTime : _autoScrollLast;
        // The first frame measures nothing, so the pace starts from the second.
        var elapsed = _autoScrollLast == TimeSpan.Zero ? TimeSpan.Zero : time - _autoScrollLast;
        _autoScrollLast = time;

        var step = AutoScroll.StepFor(_autoScrollAt.Y - _autoScrollFrom.Y, elapsed);
        if (step == 0)
        {
            return;
        }
        var offset = Math.Clamp(_scroll.VerticalOffset + step, 0d,
            Math.Max(0d, _geometry.ContentHeight - _scroll.ViewportHeight));
        // One change per frame, without animation: there must be no transition to
        // interrupt between frames.
        _scroll.ChangeView(null, offset, null, disableAnimation: true);
    }

    /// <summary>Ends the automatic scroll, tidying the display range the jumping
    /// scroll left behind.</summary>
    private void StopAutoScroll()
    {
        if (!_autoScrolling)
        {
            return;
        }
        _autoScrolling = false;
        _autoScrollMoved = false;
        CompositionTarget.Rendering -= OnAutoScrollFrame;
        _autoMark.Visibility = Visibility.Collapsed;
        ReleasePointerCaptures();
        Refresh(settled: true);
    }

    private void OnScrollerPressed(object sender, PointerRoutedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        _track.CapturePointer(e.Pointer);
        _dragging = true;
        DragScrollerTo(e.GetCurrentPoint(_track).Position.Y);
        e.Handled = true;
    }

    private void OnScrollerMoved(object sender, PointerRoutedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        if (!_dragging)
        {
            return;
        }
        DragScrollerTo(e.GetCurrentPoint(_track).Position.Y);
        e.Handled = true;
    }

    private void OnScrollerReleased(object sender, PointerRoutedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        _track.ReleasePointerCapture(e.Pointer);
        EndScrollerDrag();
        e.Handled = true;
    }

    private void EndScrollerDrag()
    {
        if (!_dragging)
        {
            return;
        }
        _dragging = false;
        _bubble.Visibility = Visibility.Collapsed;
        // The full decode and the deferred binds catch up now the scroll is free.
        Refresh(settled: true);
    }

    private void DragScrollerTo(double pointerY)
    {
        var viewport = _scroll.ViewportHeight;
        var extent = _geometry.ContentHeight;
        var thumbHeight = ScrollerGeometry.ThumbHeight(viewport, extent, 48);
        var offset = ScrollerGeometry.OffsetFor(pointerY, viewport, extent, thumbHeight);
        _scroll.ChangeView(null, offset, null, disableAnimation: true);
        ShowScroller();
    }

    private void ShowScroller()
    {
        var viewport = _scroll.ViewportHeight;
        var extent = _geometry.ContentHeight;
        if (!ScrollerGeometry.Worthwhile(viewport, extent))
        {
            _track.Visibility = Visibility.Collapsed;
            _bubble.Visibility = Visibility.Collapsed;
            return;
        }
        var thumbHeight = ScrollerGeometry.ThumbHeight(viewport, extent, 48);
        var thumbTop = ScrollerGeometry.ThumbTop(_scroll.VerticalOffset, viewport, extent, thumbHeight);

        _track.Visibility = Visibility.Visible;
        _thumb.Height = thumbHeight;
        _thumb.Margin = new(0, thumbTop, 0, 0);

        if (!_dragging)
        {
            return;
        }
        if (_geometry.DayAt(_scroll.VerticalOffset) is not { } day)
        {
            _bubble.Visibility = Visibility.Collapsed;
            return;
        }
        _bubbleText.Text = DateHeadings.Bubble(day);
        _bubble.Margin = new(0, Math.Max(0, thumbTop + (thumbHeight - 34) / 2), 24, 0);
        _bubble.Visibility = Visibility.Visible;
    }

    /// <summary>Builds a date header: a box that takes or lets go of its day, and the
    /// day's label.</summary>
    private DateHeader NewHeader()
    {
        var box = NewCheck();
        Grid.SetColumn(box, 0);
        var label = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 17,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Palette.For(_mode).WindowFg),
            VerticalAlignment = VerticalAlignment.Center,
            IsHitTestVisible = false,
        };
        Grid.SetColumn(label, 1);
        var header = new DateHeader { Box = box, Label = label };
        header.ColumnDefinitions.Add(new() { Width = new(0) });
        header.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        header.Children.Add(box);
        header.Children.Add(label);
        // Only the box takes presses, so a scroll over a label stays a scroll.
        box.PointerPressed += (sender, e) =>
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }
            TakeDay(header.Section);
            e.Handled = true;
        };
        return header;
    }

    /// <summary>The header's click: take the day, or let it go should it be taken
    /// already.</summary>
    /// <param name="section">The day.</param>
    private void TakeDay(int section)
    {
        if (section < 0 || section >= _geometry.Sections)
        {
            return;
        }
        var ids = IdsOfSection(section);
        if (ids.Count == 0)
        {
            return;
        }
        // A day that is wholly picked is let go; any other fill takes every item in it.
        var changed = DaySelection.TakesTheDay(DaySelection.Fill(ids, _selection)) ? _selection.Add(ids) : _selection.Remove(ids);
        if (changed)
        {
            AfterSelectionChanged();
        }
    }

    /// <summary>
    /// The ids a section holds, read fresh off the spine.
    /// </summary>
    private IReadOnlyList<string> IdsOfSection(int section)
    {
        if (_library is null || section < 0 || section >= _geometry.Sections)
        {
            return [];
        }
        var day = _geometry.SectionAt(section);
        var spine = _library.Spine.Id;
        // Both ends are clamped to the spine, so a day whose count runs past it is cut short
        // rather than throwing.
        var first = Math.Clamp(day.First, 0, spine.Length);
        // The end is at least the start, so an empty or negative count gives an empty segment.
        var end = Math.Clamp(day.First + day.Count, first, spine.Length);
        return new ArraySegment<string>(spine, first, end - first);
    }

    private void Place(int index, bool fill = true)
    {
        var tile = _spare.Count > 0 ? _spare.Pop() : NewTile();
        var at = _geometry.RectOf(index);
        tile.Width = at.Size;
        tile.Height = at.Size;
        Canvas.SetLeft(tile, at.X);
        Canvas.SetTop(tile, at.Y);
        tile.Tag = index;
        tile.Visibility = Visibility.Visible;
        if (!_surface.Children.Contains(tile))
        {
            _surface.Children.Add(tile);
        }
        _live[index] = tile;
        Paint(index, tile, cheap: !fill);
    }

    private HandTile NewTile()
    {
        HandTile tile = new()
        {
            CornerRadius = new(4),
            Background = new SolidColorBrush(Palette.For(_mode).TilePlaceholder),
            Children =
            {
                NewLayer(), // the backdrop: kept behind the photo
                NewLayer(), // the photo: carries the decode's own fade
                NewBadge(), // the badge for a kind that is not a photo
            },
        };
        tile.PointerPressed += (sender, e) =>
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                // A middle press scrolls (OnGridPressed); a right one opens the menu.
                return;
            }
            // A left press arms the hold and remembers the press for a drag; the modifiers are
            // kept so the release reads it as the click it came down as.
            if (sender is HandTile t && t.Tag is int down)
            {
                ArmLongPress(down, e.GetCurrentPoint(this).Position);
                Down(down, e, sender as UIElement);
            }
            if (sender is HandTile { Tag: int index })
            {
                _pressedIndex = index;
                _pressedModifiers = e.KeyModifiers;
            }
        };
        tile.RightTapped += (sender, e) =>
        {
            if (sender is not HandTile { Tag: int index })
            {
                return;
            }
            AskForMenu(index, e.GetPosition(this));
            e.Handled = true;
        };
        return tile;
    }

    /// <summary>A small badge for a kind that is not a photo, with its length
    /// alongside when there is one.</summary>
    private static Border NewBadge()
    {
        var icon = new FontIcon
        {
            Glyph = "\uE768",
            Foreground = new SolidColorBrush(Palette.Night.WindowFg),
            FontFamily = new FontFamily("Segoe Fluent Icons"),
            FontSize = 9,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var text = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 11,
            Foreground = new SolidColorBrush(Palette.Night.WindowFg),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new(4, 0, 0, 0),
        };
        var stack = new StackPanel { Orientation = Orientation.Horizontal };
        stack.Children.Add(icon);
        stack.Children.Add(text);
        return new Border
        {
            Background = new SolidColorBrush(Palette.MediaViewChip),
            CornerRadius = new(4),
            Padding = new(6, 1, 6, 1),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new(6),
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed,
            Child = stack,
        };
    }

    /// <summary>Makes the badge say what a grid tile says of each kind.</summary>
    /// <param name="tile">The tile.</param>
    /// <param name="row">The row.</param>
    private static void PaintBadge(HandTile tile, MediaRow row)
    {
        if (tile.Children.Count < 3 || tile.Children[2] is not Border badge)
        {
            return;
        }
        if (row.MessageKind != MessageKind.Video)
        {
            badge.Visibility = Visibility.Collapsed;
            return;
        }
        badge.Visibility = Visibility.Visible;
        if (badge.Child is StackPanel { Children.Count: 2 } stack &&
            stack.Children[1] is TextBlock text)
        {
            var seconds = row.DurationSeconds ?? 0;
            text.Text = seconds > 0 ? MediaClock.Length(seconds) : string.Empty;
            text.Visibility = seconds > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>The tile's click, read with the modifiers it came down with.</summary>
    /// <param name="index">The tile.</param>
    /// <param name="modifiers">What the left button came down with.</param>
    private void Click(int index, VirtualKeyModifiers modifiers)
    {
        if (IdAt(index) is not { } id)
        {
            return;
        }
        // What was being looked at stays where it was, before anything is picked.
        MoveTo(index);
        switch (SelectionKeys.Click(
            modifiers.HasFlag(VirtualKeyModifiers.Control),
            modifiers.HasFlag(VirtualKeyModifiers.Shift),
            selecting: !_selection.IsEmpty))
        {
            case ClickAction.Toggle:
                _selection.Toggle(id);
                AfterSelectionChanged();
                break;
            case ClickAction.Extend:
                Extend(index);
                break;
            default:
                _selection.AnchorAt(id);
                ItemInvoked?.Invoke(this, index);
                break;
        }
    }

    /// <summary>
    /// Everything from the anchor to the tile, taken whole: shift is a range, not a
    /// toggle, so the only way back to "just this one" is a plain click.
    /// </summary>
    /// <param name="index">The end of the range.</param>
    private void Extend(int index)
    {
        if (_library is not { } library)
        {
            return;
        }
        // Between returns an empty range when the anchor is -1, which is the case with no anchor
        // or one that has left the spine.
        var range = SelectionRange.Between(IndexOf(_selection.Anchor), index, library.Spine.Count);
        // No anchor yet: nothing to fill in.
        if (range.Count <= 0)
        {
            return;
        }
        // Extending only adds: items already picked outside the range stay picked.
        if (_selection.Add(new ArraySegment<string>(library.Spine.Id, range.First, range.Count)))
        {
            AfterSelectionChanged();
        }
    }

    /// <summary>
    /// A right click on an unselected tile is a single-item menu; on a selected one it
    /// stands for the whole selection, so the menu cannot disagree with the thumbnails.
    /// </summary>
    /// <param name="index">The tile.</param>
    /// <param name="at">The pointer, for the menu.</param>
    private void AskForMenu(int index, Point at)
    {
        if (IdAt(index) is not { } id)
        {
            return;
        }
        // The menu acts on the whole selection only when the item under it is in it; otherwise it
        // is given just that id.
        var acts = SelectionActions.ActsOnTheSelection(_selection, id);
        MenuRequested?.Invoke(this, new(index, acts ? SelectedIds() : new[] { id }, acts, at));
    }

    /// <summary>
    /// A pointer that leaves the grid stops counting as over a tile or a day.
    /// </summary>
    private void OnGridExited(object sender, PointerRoutedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        var point = e.GetCurrentPoint(this).Position;
        // An exit event can arrive while the pointer is still inside, say over a child; only a
        // real crossing of the bounds counts.
        var inside = point.X >= 0 && point.Y >= 0 && point.X < ActualWidth && point.Y < ActualHeight;
        if (inside == _pointerIn)
        {
            return;
        }
        _pointerIn = inside;
        ShowChecks();
        PaintHeaders();
    }

    /// <summary>The item the pointer is over, by the geometry rather than a hit test.</summary>
    private int HoveredItem()
    {
        if (!_pointerIn || _library is null || _geometry.ItemCount == 0)
        {
            return -1;
        }
        return _geometry.ItemAt(_pointer.X, _pointer.Y + _scroll.VerticalOffset) ?? -1;
    }

    /// <summary>The day the pointer is over, the same way the item's is found.</summary>
    private int HoveredSection()
    {
        if (!_pointerIn || _geometry.HeaderHeight <= 0 || _liveHeaders.Count == 0)
        {
            return -1;
        }
        var y = _pointer.Y + _scroll.VerticalOffset;
        foreach (var section in _liveHeaders.Keys)
        {
            if (section < 0 || section >= _geometry.Sections)
            {
                continue;
            }
            var header = _geometry.SectionAt(section);
            if (y >= header.Y && y < header.Y + header.Height)
            {
                return section;
            }
        }
        return -1;
    }

    /// <summary>Lays the box over every selected item on screen, so the picture of what
    /// is picked never leaves the grid.</summary>
    private void ShowChecks()
    {
        if (_library is null || _geometry.TileSize <= 0)
        {
            RecycleChecks();
            return;
        }

        _ = HoveredItem();

        _leavingChecks.Clear();
        foreach (var index in _liveChecks.Keys)
        {
            // A tick goes when its tile has gone off screen or its item has been let go.
            if (!_live.ContainsKey(index) || !_selection.Contains(IdAt(index)))
            {
                _leavingChecks.Add(index);
            }
        }
        foreach (var index in _leavingChecks)
        {
            if (_liveChecks.Remove(index, out var check))
            {
                check.Visibility = Visibility.Collapsed;
                _spareChecks.Push(check);
            }
        }

        foreach (var index in _live.Keys)
        {
            var selected = _selection.Contains(IdAt(index));
            // Ticks are laid only on selected tiles on screen, so there are never more than a
            // viewport's worth.
            if (!selected || _liveChecks.ContainsKey(index))
            {
                continue;
            }
            var box = _spareChecks.Count > 0 ? _spareChecks.Pop() : NewCheck();
            var at = _geometry.RectOf(index);
            box.Tag = index;
            box.Visibility = Visibility.Visible;
            // Inside the tile, at its own corner, not on its edge where the ring is drawn.
            Canvas.SetLeft(box, at.X + 6);
            Canvas.SetTop(box, at.Y + 6);
            if (!_surface.Children.Contains(box))
            {
                _surface.Children.Add(box);
            }
            _liveChecks[index] = box;
        }

        PaintChecks();
    }

    /// <summary>Paints every live box against the selection, once.</summary>
    private void PaintChecks()
    {
        if (_liveChecks.Count == 0)
        {
            return;
        }
        var palette = Palette.For(_mode);
        foreach (var (index, box) in _liveChecks)
        {
            var picked = _selection.Contains(IdAt(index));
            PaintCheck(box, picked ? DayFill.All : DayFill.None, onPhoto: true, palette);
            Words(box, picked ? Text.SelectionDeselect : Text.MenuSelect);
        }
    }

    /// <summary>A tick box: created once, then only borrowed and given back, for the
    /// same reason the tiles are.</summary>
    private HandCheck NewCheck()
    {
        var box = new HandCheck
        {
            Width = 20,
            Height = 20,
            CornerRadius = new(10),
            BorderThickness = new(2),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                new FontIcon
                {
                    Foreground = new SolidColorBrush(Palette.CheckFg),
                    Glyph = string.Empty,
                    FontFamily = new("Segoe Fluent Icons"),
                    FontSize = 12,
                },
            },
        };
        Canvas.SetZIndex(box, 2);
        box.PointerPressed += (sender, e) =>
        {
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }
            if (sender is HandCheck { Tag: int index } && IdAt(index) is { } id)
            {
                Down(index, e, sender as UIElement);
                MoveTo(index);
                _selection.Toggle(id);
                AfterSelectionChanged();
            }
            e.Handled = true;
        };
        return box;
    }

    /// <summary>Paints a box and its glyph for where it sits.</summary>
    /// <param name="box">The box.</param>
    /// <param name="fill">How much of what the box stands for is picked.</param>
    /// <param name="onPhoto">Whether the picture, rather than the wall, is behind it.</param>
    /// <param name="palette">The palette, for the box where the picture is not.</param>
    private static void PaintCheck(HandCheck box, DayFill fill, bool onPhoto, Palette palette)
    {
        // This is true when nothing is picked; the accent colours are for a part or the whole
        // picked.
        var nothingPicked = fill == DayFill.None;
        // Anything picked paints the accent, a part as much as the whole.
        box.Background = new SolidColorBrush(nothingPicked
            ? onPhoto ? Palette.CheckBg : Colors.Transparent
            : Palette.Accent);
        box.BorderBrush = new SolidColorBrush(nothingPicked
            ? onPhoto ? Palette.CheckFg : palette.WindowSubTextFg
            : Palette.Accent);
        if (box.Children[0] is FontIcon icon)
        {
            icon.Glyph = fill switch
            {
                DayFill.Some => PartGlyph,
                DayFill.All => TickGlyph,
                _ => string.Empty,
            };
        }
    }

    /// <summary>Gives a control the words a screen reader and a tooltip both want on it;
    /// a glyph and a border say nothing by themselves.</summary>
    /// <param name="control">The control.</param>
    /// <param name="key">What the control says, in the key the catalogue says it in.</param>
    private static void Words(FrameworkElement control, Text key)
    {
        var text = Strings.Of(key);
        ToolTipService.SetToolTip(control, text);
        AutomationProperties.SetName(control, text);
    }

    /// <summary>Follows the selection out: repaints the boxes and tells the host.</summary>
    private void AfterSelectionChanged()
    {
        ShowChecks();
        PaintHeaders();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The item at an index, or null past the end.</summary>
    /// <param name="index">The index.</param>
    /// <returns>The id.</returns>
    private string? IdAt(int index) => _library?.Spine.IdAt(index);

    /// <summary>Where an id sits in the spine, or -1.</summary>
    private int IndexOf(string? id)
    {
        if (id is null || _library is not { } library)
        {
            return -1;
        }
        var spine = library.Spine.Id;
        for (var i = 0; i < spine.Length; i++)
        {
            if (StringComparer.Ordinal.Equals(spine[i], id))
            {
                return i;
            }
        }
        return -1;
    }

    private static bool Held(VirtualKey key) =>
        InputKeyboardSource.GetKeyStateForCurrentThread(key)
            .HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down);

    /// <summary>Retires a set of tiles.</summary>
    /// <param name="indices">The indices.</param>
    private void Recycle(IReadOnlyList<int> indices)
    {
        foreach (var index in indices)
        {
            if (!_live.Remove(index, out var tile))
            {
                continue;
            }
            Clear(BackdropOf(tile));
            Clear(PictureOf(tile));
            // A tile being recycled may not show a badge that belonged to its last row.
            if (tile.Children.Count > 2 && tile.Children[2] is Border badge)
            {
                badge.Visibility = Visibility.Collapsed;
            }
            tile.Visibility = Visibility.Collapsed;
            _spare.Push(tile);
        }
    }

    /// <summary>Shows what an item has to show with: its picture when one is cached,
    /// a badge when its kind is not a photo.</summary>
    /// <param name="index">The index.</param>
    /// <param name="tile">The tile.</param>
    /// <param name="cheap">
    /// Whether the tile is on the move, where no decode is started.
    /// </param>
    private void Paint(int index, HandTile tile, bool cheap = false)
    {
        if (!_rows.TryGetValue(index, out var row))
        {
            return;
        }
        PaintBadge(tile, row);

        // The decode size follows the tile and the display's scale, with 1 when the element is not
        // yet in a window.
        var wanted = GridGeometry.DecodeSizeFor(_geometry.TileSize, (XamlRoot?.RasterizationScale) ?? 1);
        var layer = PictureOf(tile);

        if (_pictures.Get(row.Id, wanted) is { } full)
        {
            // A cached bitmap whose pixels are not there yet is shown with a fade still owed,
            // which ImageOpened pays later.
            Show(layer, full, fresh: full.PixelWidth == 0);
            return;
        }

        // The file on disk, decoded at the tile's size, unless the decoder already
        // refused it. Whatever the layer showed before, or the cached miniThumb, stays
        // behind it as the backdrop while it decodes.
        if (!cheap && row.PreviewPath is { Length: > 0 } path && !_undecodable.Contains(row.Id) && File.Exists(path))
        {
            var bitmap = Decode(row, path, wanted);
            // The bitmap is cached as soon as it is requested, before its pixels arrive, so a tile
            // placed again shares the same decode.
            _pictures.Put(row.Id, wanted, bitmap, TileDecode.CostOf(wanted, row.Width, row.Height));
            // The picture shown before, or the cached miniThumb, stays as the backdrop while the
            // new decode fills in over it.
            if (StateOf(layer).Shown is { PixelWidth: > 0 } shown)
            {
                Show(BackdropOf(tile), shown, fresh: false);
            }
            else if (_pictures.Get(row.Id, MiniThumbSize) is { } under)
            {
                Show(BackdropOf(tile), under, fresh: false);
            }
            Show(layer, bitmap, fresh: true);
        }
        else if (_pictures.Get(row.Id, MiniThumbSize) is { } thumbnail)
        {
            Show(BackdropOf(tile), thumbnail, fresh: false);
        }
        else if (!cheap && row.MiniThumb is { Length: > 0 } mini)
        {
            _ = SetMiniThumbAsync(row.Id, tile, index, mini);
        }
    }

    /// <summary>Turns a decode request into the bitmap that stands to be scaled.</summary>
    /// <param name="row">The row.</param>
    /// <param name="path">The file.</param>
    /// <param name="wanted">The size the tile was placed at.</param>
    /// <returns>The bitmap.</returns>
    private BitmapImage Decode(MediaRow row, string path, int wanted)
    {
        // Width or height, never both: pinning both stretches.
        var box = TileDecode.For(wanted, row.Width, row.Height);
        BitmapImage bitmap = new()
        {
            DecodePixelType = DecodePixelType.Physical,
        };
        // The uniform-to-fill stretch covers both axes off the short one, so the
        // long axis comes out exactly as the tile needs it.
        if (box.Width > 0)
        {
            bitmap.DecodePixelWidth = box.Width;
        }
        else
        {
            bitmap.DecodePixelHeight = box.Height;
        }
        // A file the decoder cannot open is written off rather than asked for again.
        var id = row.Id;
        bitmap.ImageFailed += (_, _) => Undecodable(id, wanted);
        bitmap.UriSource = new(path);
        return bitmap;
    }

    /// <summary>Writes off a decode the device could not do: remembered so the
    /// next visit paints what the grid already has rather than asking again, and
    /// repainted now.</summary>
    private void Undecodable(string id, int size)
    {
        _undecodable.Add(id);
        // The bitmap is taken out of the cache so the repaint that follows does not show it again.
        _pictures.Remove(id, size);
        foreach (var (index, tile) in _live)
        {
            if (_rows.TryGetValue(index, out var row) && string.Equals(row.Id, id, StringComparison.Ordinal))
            {
                Clear(PictureOf(tile));
                // The repaint finds the id written off and falls back to the miniThumb or the
                // placeholder.
                Paint(index, tile);
            }
        }
    }

    /// <summary>The layer behind the photo.</summary>
    private static Image BackdropOf(HandTile tile) => (Image)tile.Children[0];

    /// <summary>The layer the photo is shown in.</summary>
    private static Image PictureOf(HandTile tile) => (Image)tile.Children[1];

    /// <summary>What a layer is showing, and whether it still owes a fade.</summary>
    private static Layer StateOf(Image layer) => (Layer)layer.Tag;

    /// <summary>Makes a picture layer that fades its bitmap in once the pixels are there.</summary>
    private Image NewLayer()
    {
        Image layer = new() { Stretch = Stretch.UniformToFill };
        layer.Tag = new Layer(ElementCompositionPreview.GetElementVisual(layer));
        layer.ImageOpened += (sender, _) =>
        {
            if (sender is Image { Tag: Layer state } && state.AwaitingFade && state.Shown is { PixelWidth: > 0 })
            {
                state.AwaitingFade = false;
                FadeIn(state.Visual);
            }
        };
        return layer;
    }

    /// <summary>Puts a bitmap in a layer, fading it in when it is fresh.</summary>
    /// <param name="layer">The layer.</param>
    /// <param name="bitmap">The bitmap, or null for nothing.</param>
    /// <param name="fresh">Whether it arrives with a fade.</param>
    private void Show(Image layer, BitmapImage? bitmap, bool fresh)
    {
        var state = StateOf(layer);
        // The same bitmap again changes nothing, but a fade that was still owed is paid once its
        // pixels are there.
        if (ReferenceEquals(state.Shown, bitmap))
        {
            if (state.AwaitingFade && bitmap is { PixelWidth: > 0 })
            {
                state.AwaitingFade = false;
                FadeIn(state.Visual);
            }
            return;
        }
        state.Shown = bitmap;
        state.Visual.StopAnimation("Opacity");
        if (bitmap is null || !fresh)
        {
            state.AwaitingFade = false;
            state.Visual.Opacity = 1;
            layer.Source = bitmap;
            return;
        }
        // A fresh bitmap starts hidden; it fades in here when its pixels are already there, or
        // from ImageOpened otherwise.
        state.Visual.Opacity = 0;
        state.AwaitingFade = true;
        layer.Source = bitmap;
        // A bitmap that already has its pixels fades in now.
        if (state.AwaitingFade && bitmap.PixelWidth > 0)
        {
            state.AwaitingFade = false;
            FadeIn(state.Visual);
        }
    }

    /// <summary>Empties a layer.</summary>
    private static void Clear(Image layer)
    {
        var state = StateOf(layer);
        state.Shown = null;
        state.AwaitingFade = false;
        state.Visual.StopAnimation("Opacity");
        state.Visual.Opacity = 1;
        layer.Source = null;
    }

    /// <summary>Fades a layer in, with one animation shared by every tile.</summary>
    private void FadeIn(Visual visual)
    {
        // The animation is made once, on the first compositor seen, and used for every tile.
        if (_fade is null)
        {
            var compositor = visual.Compositor;
            var easing = compositor.CreateCubicBezierEasingFunction(new Vector2(0, 0), new Vector2(0.2f, 1));
            _fade = compositor.CreateScalarKeyFrameAnimation();
            _fade.InsertKeyFrame(0, 0);
            _fade.InsertKeyFrame(1, 1, easing);
            _fade.Duration = TimeSpan.FromMilliseconds(150);
        }
        visual.StartAnimation("Opacity", _fade);
    }

    /// <summary>
    /// Asks for a preview at the tile's size for every tile on screen that has none yet,
    /// and starts up to three drains to work through them.
    /// </summary>
    private void Sharpen()
    {
        if (_previews is null || _library is null)
        {
            return;
        }

        var wanted = GridGeometry.DecodeSizeFor(_geometry.TileSize, (XamlRoot?.RasterizationScale) ?? 1);
        foreach (var (index, _) in _live)
        {
            // Documents have no picture to sharpen, and a row not yet read from the window has no
            // id to ask for.
            if (!_rows.TryGetValue(index, out var row) || row.MessageKind == MessageKind.Document)
            {
                continue;
            }
            // A preview already fetched at this size or larger is not asked for again; a smaller
            // tile after a scale change needs nothing more.
            if (_sharpened.TryGetValue(row.Id, out var done) && done >= wanted)
            {
                continue;
            }
            // A file on disk whose shorter side already reaches the wanted size counts as
            // sharpened without any fetch.
            if (TelegramPreviews.ShortestIn(row.PreviewPath) >= wanted)
            {
                _sharpened[row.Id] = wanted;
            }
            else
            {
                _decodes.Submit(new DecodeRequest(index, row.Id, wanted));
            }
        }

        // One token source is shared by every drain until Close cancels it; Close sets it to null
        // so the next Sharpen starts a fresh one.
        _sharpening ??= new CancellationTokenSource();
        // At most three previews are fetched at once; each drain keeps taking requests until the
        // scheduler is empty.
        while (_drainers < 3 && _decodes.PendingCount > 0)
        {
            _drainers++;
            _ = DrainAsync(_sharpening.Token);
        }
    }

    /// <summary>Works through the pending previews, storing each path and repainting its
    /// tile when it is still on screen.</summary>
    /// <param name="cancellationToken">Stops the drain.</param>
    private async Task DrainAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Up to three drains share one scheduler; each takes a request, fetches it, and hands
            // the key back through Complete in the finally, so a failed or skipped request never
            // stays counted as in flight.
            while (!cancellationToken.IsCancellationRequested && _decodes.Take() is { } request)
            {
                // The generation is read as each request is taken, so a preview that lands after
                // Show moved on is stored but never written into the new rows or tiles, while a
                // request of the new generation is.
                var generation = _generation;
                try
                {
                    if (!_rows.TryGetValue(request.Index, out var row) || row.Id != request.Key)
                    {
                        continue;
                    }
                    var path = await _previews!(row, request.Size, cancellationToken);
                    if (path is null || _library is null || cancellationToken.IsCancellationRequested)
                    {
                        continue;
                    }
                    // The path is written to the database before the generation check: a preview
                    // fetched for a chat that has since closed is still kept for the next visit.
                    await _library.Database.Media.SetPreviewPathsAsync([new(row.Id, path)], cancellationToken);
                    // The library or the rows may have moved on while the preview was fetched.
                    if (generation != _generation || !_rows.TryGetValue(request.Index, out var now) ||
                        !string.Equals(now.Id, request.Key, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    // Sharpened only once it reaches the rows, so one that did not is asked again.
                    _sharpened[row.Id] = request.Size;
                    // A path that differs from the row's old one makes the cached decode at this
                    // size stale, so it is dropped and Paint decodes the new file.
                    if (!string.Equals(now.PreviewPath, path, StringComparison.OrdinalIgnoreCase))
                    {
                        _pictures.Remove(now.Id, request.Size);
                    }
                    _rows[request.Index] = now with { PreviewPath = path };
                    if (_live.TryGetValue(request.Index, out var tile))
                    {
                        // Repainted only when the tile is still on screen; an index scrolled away
                        // keeps the new row for when it returns.
                        Paint(request.Index, tile);
                    }
                }
                catch (Exception) when (!cancellationToken.IsCancellationRequested)
                {
                    // A preview that fails leaves the tile as it was.
                }
                finally
                {
                    _decodes.Complete(request.Key);
                }
            }
        }
        finally
        {
            // Counted down in the finally even when the drain is cancelled or throws, or Sharpen
            // would believe three drains were still running and start none.
            _drainers--;
        }
    }

    /// <summary>Decodes the cached miniThumb and binds it as the backdrop, with no
    /// network access. The tile is checked again afterwards, so a bind that arrives
    /// after the tile recycled finishes quietly.</summary>
    /// <param name="id">The cache id the tile was meant for.</param>
    /// <param name="tile">The tile.</param>
    /// <param name="index">The tile's index.</param>
    /// <param name="bytes">The miniThumb bytes.</param>
    private async Task SetMiniThumbAsync(string id, HandTile tile, int index, byte[] bytes)
    {
        try
        {
            using InMemoryRandomAccessStream stream = new();
            using (DataWriter writer = new(stream))
            {
                writer.WriteBytes(bytes);
                await writer.StoreAsync();
                // The stream is detached before the writer is disposed, so disposing the writer
                // does not close the stream that is read next.
                writer.DetachStream();
            }
            stream.Seek(0);
            BitmapImage icon = new();
            await icon.SetSourceAsync(stream);
            // Kept at size 0, where the backdrop looks for it.
            _pictures.Put(id, MiniThumbSize, icon, TileDecode.MiniThumbCost);
            // The tile may have recycled, or be showing another row by now.
            if (_live.TryGetValue(index, out var now) && ReferenceEquals(now, tile) &&
                _rows.TryGetValue(index, out var row) && string.Equals(row.Id, id, StringComparison.Ordinal))
            {
                Show(BackdropOf(tile), icon, fresh: true);
            }
        }
        catch (Exception)
        {
            // A miniThumb that cannot be decoded quietly leaves the placeholder in place.
        }
    }

    /// <summary>
    /// Reads the newly-needed range of rows, and only the new part of it: fetching
    /// 150 000 rows to show 30 of them was what made opening the gallery slow.
    /// </summary>
    /// <param name="range">The visible range plus its margin.</param>
    private async void EnsureWindow(ItemRange range)
    {
        // Only one window is read at a time; scrolling while it is in flight is caught up by the
        // next Refresh once this one finishes.
        if (_library is not { } library || _fetching || !RowWindow.NeedsFetch(range, _windowStart, _windowEnd, library.Count))
        {
            return;
        }

        var (start, count) = RowWindow.Span(range, library.Count);

        if (count <= 0)
        {
            return;
        }

        var generation = _generation;
        _fetching = true;
        try
        {
            var rows = await library.WindowAsync(start, count);
            // A library replaced while the rows were read must not take them: the indices belong
            // to the old spine.
            if (generation != _generation)
            {
                return;
            }
            for (var i = 0; i < rows.Count; i++)
            {
                _rows[start + i] = rows[i];
            }
            _windowStart = start;
            _windowEnd = start + rows.Count;
            // Rows streamed in during a scroll bind placeholders only: the expensive
            // display-size decode waits for scroll-settle.
            foreach (var (index, tile) in _live)
            {
                // Rows arriving while the day scroller is dragged bind cheaply; EndScrollerDrag
                // settles them with a full decode.
                Paint(index, tile, cheap: _dragging);
            }
            // The pass that asked for these rows had none to ask previews for.
            if (!_dragging)
            {
                Sharpen();
            }
        }
        catch (Exception)
        {
            // The cells stay placeholders until a window loads.
        }
        finally
        {
            _fetching = false;
        }
    }

    /// <summary>Moves the keyed rows across to a new spine's indices, which a filter
    /// has reordered: a row read against the old ones would be bound to the wrong photo.</summary>
    /// <param name="spine">The new spine's ids, or null when there is none.</param>
    private void Rekey(string[]? spine)
    {
        // With no spine to follow, every kept row is thrown away, since its index would point at
        // another chat's item.
        if (spine is null || _rows.Count == 0)
        {
            _rows.Clear();
            return;
        }

        var known = new Dictionary<string, MediaRow>(_rows.Count, StringComparer.Ordinal);
        foreach (var row in _rows.Values)
        {
            known[row.Id] = row;
        }
        _rows.Clear();
        // An index is found for each kept row by its id, so a row the filter took out is dropped
        // and one it moved follows its id.
        for (var i = 0; i < spine.Length; i++)
        {
            if (known.TryGetValue(spine[i], out var row))
            {
                _rows[i] = row;
            }
        }
    }

    /// <summary>A date header, with how many of its items are picked.</summary>
    private sealed class DateHeader : Grid
    {
        /// <summary>The box that carries the day's own tick and takes the day's presses.</summary>
        public required HandCheck Box { get; init; }

        /// <summary>The day.</summary>
        public required TextBlock Label { get; init; }

        /// <summary>Which section it shows.</summary>
        public int Section { get; set; } = -1;
    }

    /// <summary>What a picture layer shows, and its fade.</summary>
    private sealed class Layer
    {
        public Layer(Visual visual)
        {
            Visual = visual;
        }

        /// <summary>The layer's composition visual, which the fade animates.</summary>
        public Visual Visual { get; }

        /// <summary>The bitmap the layer shows.</summary>
        public BitmapImage? Shown { get; set; }

        /// <summary>Whether the fade waits for the bitmap's pixels.</summary>
        public bool AwaitingFade { get; set; }
    }
}
