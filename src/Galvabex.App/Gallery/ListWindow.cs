namespace Galvabex.App.Gallery;

/// <summary>Which rows of a list are alive at a given scroll offset</summary>
/// <remarks>
/// The offset and viewport are divided by a uniform row height to find the first and the one-past-last
/// row, widened by an overscan margin on each side and clamped to the list.
/// </remarks>
public static class ListWindow
{
    /// <summary>
    /// The items to project for a list scrolled to <paramref name="offset" />, with
    /// <paramref name="overscan" /> items of margin each side
    /// </summary>
    public static ItemRange Visible(
        double offset,
        double viewport,
        double rowHeight,
        int count,
        int overscan
    )
    {
        // Empty lists, zero or negative row heights and non-finite sizes all give the empty range
        // 0 to 0 instead of dividing by zero or casting infinity to int.
        if (count <= 0 || rowHeight <= 0 || viewport <= 0 || double.IsFinite(viewport) is false || double.IsFinite(offset) is false)
        {
            return new(0, 0);
        }

        // A negative offset, as from overscrolling, counts as the top of the list.
        var position = Math.Max(0, offset);

        var first = (int)Math.Floor(position / rowHeight) - Math.Max(0, overscan);
        // Ceiling counts a partly visible last row. With offset 250, viewport 300, row height 100
        // and overscan 2: first is 2 - 2 = 0 and beyond is 6 + 2 = 8.
        var beyond = (int)Math.Ceiling((position + viewport) / rowHeight) + Math.Max(0, overscan);

        first = Math.Clamp(first, 0, count);
        // Clamping beyond to at least first keeps the range from ever being reversed.
        beyond = Math.Clamp(beyond, first, count);

        return new(first, beyond);
    }
}
