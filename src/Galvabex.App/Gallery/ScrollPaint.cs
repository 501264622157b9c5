namespace Galvabex.App.Gallery;

/// <summary>
/// Whether the shelf's fill may start in the span the view has just scrolled into.
/// <para>
/// A measurement over a moving viewport verifies nothing about live ground: however much lookahead was banked behind a move, it is cells leaving
/// the viewport, and they are exactly what is measured.
/// </para>
/// </summary>
public static class ScrollPaint
{
    /// <summary>
    /// A settled shelf always fills. While dragging nothing new fills; otherwise a tick of a move fills only when the previous and current
    /// viewports overlap.
    /// </summary>
    public static bool Fills(bool settled, bool dragging, ItemRange previous, ItemRange current)
        => settled || (!dragging && previous.Overlaps(current));
}
