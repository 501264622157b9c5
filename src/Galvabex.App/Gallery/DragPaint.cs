namespace Galvabex.App.Gallery;

/// <summary>One item a line of paint reached, and the state it is given.</summary>
public readonly record struct PaintStep(string Id, bool Chosen);

/// <summary>
/// A line of paint drawn across the grid after a hold: every item it crosses is given the opposite of the state the
/// first item had when pressed, so a line started on a picked item unpicks, and one started on an unpicked item picks.
/// Each item is painted once a line, so crossing back over an item does not flip it again.
/// </summary>
public sealed class DragPaint
{
    /// <summary>The distance between two points the line is sampled at, under the smallest tile.</summary>
    private const double Spacing = 8;

    /// <summary>The band along the top and bottom edges where the grid scrolls itself.</summary>
    private const double Edge = 48;

    /// <summary>The fastest self-scroll, in pixels a millisecond, reached at the edge and beyond.</summary>
    private const double Fastest = 1.5;

    private readonly HashSet<string> _painted = new(StringComparer.Ordinal);
    private readonly bool _chosen;

    public DragPaint(string id, bool wasChosen)
    {
        ArgumentNullException.ThrowIfNull(id);
        _chosen = !wasChosen;
        _painted.Add(id);
        Start = new PaintStep(id, _chosen);
    }

    /// <summary>The item the line started on, with the state the whole line gives.</summary>
    public PaintStep Start { get; }

    /// <summary>
    /// The step for an item the line is over; null for an item this line has painted before, or one already in the
    /// state the line gives.
    /// </summary>
    public PaintStep? Over(string id, bool chosen)
    {
        if (!_painted.Add(id) || chosen == _chosen)
        {
            return null;
        }

        return new PaintStep(id, _chosen);
    }

    /// <summary>How many points to sample between two pointer positions, so no tile is stepped over.</summary>
    public static int Samples(double x0, double y0, double x1, double y1)
    {
        var distance = Math.Sqrt(((x1 - x0) * (x1 - x0)) + ((y1 - y0) * (y1 - y0)));
        return double.IsFinite(distance) ? (int)Math.Ceiling(distance / Spacing) : 0;
    }

    /// <summary>
    /// The speed the grid scrolls itself at, in pixels a millisecond: negative near the top, positive near the bottom,
    /// growing towards the edge, and 0 away from both.
    /// </summary>
    public static double ScrollSpeed(double y, double viewportHeight)
    {
        if (viewportHeight <= 0 || !double.IsFinite(y))
        {
            return 0;
        }

        if (y < Edge)
        {
            return -Fastest * Math.Min(1, (Edge - y) / Edge);
        }

        if (y > viewportHeight - Edge)
        {
            return Fastest * Math.Min(1, (y - (viewportHeight - Edge)) / Edge);
        }

        return 0;
    }
}
