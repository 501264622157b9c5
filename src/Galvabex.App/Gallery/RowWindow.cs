namespace Galvabex.App.Gallery;

/// <summary>
/// Where the span the window holds in the rows should sit, and whether the span it holds still covers what is on screen.
/// <para>
/// THE QUESTION these answer is entirely inside here — whether a move can leave what must be on screen with
/// nothing to draw it, and where to build instead — so it is a few numbers and a window's size rather than a
/// fleck of the gallery's state.
/// </para>
/// <para>
/// AROUND the gallery's own start and end the window simply is shorter: the needs are clamped to what exists,
/// and the start clamped, and so there is nothing further to fetch on that side.
/// </para>
/// <para>
/// THE SIZE is at least <see cref="Minimum"/> rows.
/// </para>
/// </summary>
public static class RowWindow
{
    /// <summary>
    /// Three screens of it, centred on where the eye is: one visible plus a screenful of lookahead to either
    /// side.
    /// </summary>
    private const int Bands = 3;

    /// <summary>The least the window ever holds.</summary>
    public const int Minimum = 400;

    /// <summary>
    /// Example: 50 visible rows give 150, so the 400 floor decides until more than 133 rows are on
    /// screen.
    /// </summary>
    public static int SizeFor(ItemRange visible) => Math.Max(Minimum, visible.Count * Bands);

    /// <summary>
    /// Whether what is on screen, with half a screen of leeway either side, has left what the window holds.
    /// <para>
    /// Half a screen early, so that a build is started while the window still has room left.
    /// </para>
    /// </summary>
    public static bool NeedsFetch(ItemRange visible, int loadedFirst, int loadedLast, int count)
    {
        if (visible.Count == 0 || count <= 0)
        {
            return false;
        }

        // At least one row of leeway, so a one-row viewport still fetches before touching the
        // edge.
        var leeway = Math.Max(1, visible.Count / 2);
        var firstNeeded = Math.Max(0, visible.First - leeway);  // 0 at the gallery's own top, the count at its end
        // Clamped to the count, so near the end the need can never exceed what exists and never
        // asks for rows past it.
        var lastNeeded = Math.Min(count, visible.Last + leeway);
        return firstNeeded < loadedFirst || lastNeeded > loadedLast;
    }

    /// <summary>The window around where the eye is: as big as asked (capped to the gallery), clamped so it stays inside the gallery's own start and end.</summary>
    public static (int Start, int Count) Span(ItemRange visible, int count)
    {
        if (count <= 0)
        {
            return (0, 0);
        }

        // A gallery smaller than the window is held whole.
        var length = Math.Min(SizeFor(visible), count);
        // Centred on the visible middle, then pushed back inside 0..count-length; example: 1000
        // rows, window 400, visible middle at 950 gives start 600.
        var start = Math.Clamp(visible.First + (visible.Count / 2) - (length / 2), min: 0, max: count - length);
        return (start, length);
    }
}
