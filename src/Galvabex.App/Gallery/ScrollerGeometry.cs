namespace Galvabex.App.Gallery;

/// <summary>
/// The arithmetic the gallery's custom thumb is built from — where it sits, how tall it is, and what a drag of it asks of the scroller.
/// <para>
/// Pulled out of the code-behind because it is where this kind of thing goes wrong silently: a thumb that is a pixel too long still paints, and a
/// proportion computed against the wrong extent only shows up as a thumb that is never quite where the content is. What is asserted on here is
/// the numbers.
/// </para>
/// </summary>
public static class ScrollerGeometry
{
    /// <summary>
    /// How tall the thumb is: the viewport's share of the content's height, with a minimum so a thousand-screen library still has
    /// something to catch.
    /// </summary>
    public static double ThumbHeight(double viewportHeight, double contentHeight, double minimum)
    {
        // Non-finite, zero or non-overflowing sizes all fall back to a full-track thumb.
        if (!AreUsable(viewportHeight, contentHeight) || contentHeight <= viewportHeight)
        {
            return viewportHeight;   // nothing to scroll to: the thumb fills its own track
        }

        // Example: viewport 600, content 6000 gives 60 px before the minimum applies.
        var proportional = viewportHeight * (viewportHeight / contentHeight);
        // The minimum is capped by the viewport so a tiny viewport cannot get a thumb taller than
        // its track.
        return Math.Clamp(proportional, Math.Min(minimum, viewportHeight), viewportHeight);
    }

    /// <summary>Where the thumb's top edge sits, given where the content is: 0 at the top of the track when the content is at its top.</summary>
    public static double ThumbTop(double scrollOffset, double viewportHeight, double contentHeight, double thumbHeight)
    {
        var travel = Travel(viewportHeight, thumbHeight);
        var scrollable = Scrollable(viewportHeight, contentHeight);
        if (travel <= 0 || scrollable <= 0)
        {
            return 0;
        }

        // The offset is clamped to 0..1 so overscroll never draws the thumb outside its track.
        return Math.Clamp(scrollOffset / scrollable, 0, 1) * travel;
    }

    /// <summary>
    /// The content offset a drag of the thumb asks for, with the pointer held at the thumb's middle and clamped to the track's travel.
    /// </summary>
    public static double OffsetFor(double pointerY, double viewportHeight, double contentHeight, double thumbHeight)
    {
        var travel = Travel(viewportHeight, thumbHeight);
        var scrollable = Scrollable(viewportHeight, contentHeight);
        if (travel <= 0 || scrollable <= 0)
        {
            return 0;
        }

        // Subtracting half the thumb keeps the pointer at the thumb's middle; the clamp stops
        // drags beyond either end of the track.
        var ratio = Math.Clamp(pointerY - (thumbHeight / 2), 0, travel) / travel;
        return ratio * scrollable;
    }

    /// <summary>
    /// Whether the thumb has enough to do to be worth showing at all: content that barely overflows would make a thumb that nearly fills its own
    /// track.
    /// </summary>
    public static bool Worthwhile(double viewportHeight, double contentHeight)
        => AreUsable(viewportHeight, contentHeight) && contentHeight > viewportHeight * 1.5;

    private static double Travel(double viewportHeight, double thumbHeight)
        => Math.Max(0, viewportHeight - thumbHeight);

    private static double Scrollable(double viewportHeight, double contentHeight)
        => Math.Max(0, contentHeight - viewportHeight);

    private static bool AreUsable(double viewportHeight, double contentHeight)
        => double.IsFinite(viewportHeight) && double.IsFinite(contentHeight) && viewportHeight > 0 && contentHeight > 0;
}
