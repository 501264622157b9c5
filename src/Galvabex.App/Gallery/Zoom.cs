namespace Galvabex.App.Gallery;

/// <summary>
/// Two things, which move together because one of them is made of the other.
/// <para>
/// <see cref="Scale"/> is how much larger than the viewport the content is stretched. <c>1.0</c> is the untouched fit, <c>8.0</c> is the deepest
/// anyone goes, and <c>1.25</c> is one notch of the mouse wheel.
/// </para>
/// <para>
/// <see cref="PanX"/> and <see cref="PanY"/> are measured from the viewport's middle, the place both the slider and the wheel speak from, rather
/// than from the ScrollViewer's own scroll offsets, which are measured from the content's top-left. Pan is held actual by being applied:
/// <see cref="PhotoZoom.Settled"/> presses it against the drawn size the moment that size changes. For a fit it scrolls the picture inside the
/// viewport, and it renders exactly nothing when the picture already fits.
/// </para>
/// </summary>
public readonly record struct Zoom(double Scale, double PanX, double PanY)
{
    /// <summary>
    /// True when the picture is as it was opened, up to a rounding step such as a wheel in and back out leaves — the button's mark, and what tells
    /// a deliberate zoom from a pan with an invisible 1.0001 in it.
    /// </summary>
    public bool IsFitted => Scale < 1.001;
}

/// <summary>
/// The viewer's zoom, with the arithmetic pulled out of the view so it can be asked numbers.
/// <para>
/// What is asserted on is therefore the stuff that invites drift: a wheel and the slider holding one picture in the same place; a slider position
/// working out to the same number whichever way it was arrived at; the fit costing nothing; and a pan not outlasting the picture being bigger than
/// the viewport, because carrying it on into a fitted picture would hide it from every way back.
/// </para>
/// </summary>
public static class PhotoZoom
{
    /// <summary>The picture as it was opened — nothing larger than the viewport, nothing to pan.</summary>
    public const double Fit = 1;

    /// <summary>The deepest anyone goes: enough to count pixels on a 24 MP frame with room to spare, without being lost after two crashed wheel ticks.</summary>
    public const double Most = 8;

    /// <summary>
    /// One notch of the mouse wheel, at the magnitude WinUI reports for a detent.
    /// </summary>
    public const double Notch = 1.25;

    /// <summary>The untouched state: fitted, and panned nowhere.</summary>
    public static Zoom None { get; } = new Zoom(Fit, 0, 0);

    /// <summary>
    /// What <paramref name="scale"/> becomes <paramref name="notches"/> detents later, the way the wheel's own zoom works: from where the picture
    /// actually is, and always inside what can be told apart from fit — so a long scroll stops at the depth rather than one detent short of it.
    /// </summary>
    public static double Scaled(double scale, int notches)
    {
        // A NaN, infinite, zero or negative start would poison every later multiply, so the wheel
        // restarts from the fit instead.
        if (!double.IsFinite(scale) || scale <= 0)
        {
            return Fit;
        }

        // Clamping after the power lets a long scroll land exactly on Most: 6.0 after one notch is
        // 7.5, after two is 9.375 and is held at 8.
        return Math.Clamp(scale * Math.Pow(Notch, notches), Fit, Most);
    }

    /// <summary>
    /// The state after asking for <paramref name="to"/>, changing nothing else about the world: the content point under
    /// (<paramref name="atX"/>, <paramref name="atY"/>) — px, measured from the viewport's top-left — is kept under the same place, whichever way the
    /// step points.
    /// <para>
    /// The slider passes the viewport's middle and the wheel passes the cursor, so both zoom around the place they were asked from.
    /// </para>
    /// <para>
    /// What keeps the maths short is that the pan is measured from the viewport's middle: the point is turned into that frame once, and the pan
    /// follows it by the ratio of the two scales.
    /// </para>
    /// </summary>
    public static Zoom Towards(Zoom now, double to, double atX, double atY, double viewportWidth, double viewportHeight)
    {
        // A zero current scale would make the ratio below divide by zero; any unusable input
        // resets to the untouched state.
        if (now.Scale <= 0 || !double.IsFinite(to) || to <= 0
            || !double.IsFinite(viewportWidth) || !double.IsFinite(viewportHeight))
        {
            return None;
        }

        // Example: going from 2 to 4 doubles the distance of every content point from the
        // viewport's middle, so the pan must follow by 2.
        var ratio = to / now.Scale;
        // The anchor point moved into the middle-centred frame the pan is measured in.
        var centreX = atX - (viewportWidth / 2);
        var centreY = atY - (viewportHeight / 2);
        // The point's offset from the pan is scaled by the ratio and subtracted from the point, so
        // the content under (atX, atY) stays under it.
        return new Zoom(to,
            centreX - (ratio * (centreX - now.PanX)),
            centreY - (ratio * (centreY - now.PanY)));
    }

    /// <summary>The state after the user drags the picture by (<paramref name="byX"/>, <paramref name="byY"/>) px — pan beside scale, and untouched otherwise.</summary>
    public static Zoom Panned(Zoom now, double byX, double byY)
    {
        // A NaN drag would stay in the pan for good, so a non-finite step is ignored whole.
        if (!double.IsFinite(byX) || !double.IsFinite(byY))
        {
            return now;
        }

        return now with
        {
            PanX = now.PanX + byX,
            PanY = now.PanY + byY
        };
    }

    /// <summary>
    /// The same state with its pan made true of the picture as drawn, over a viewport of the given size and a content of the given natural size
    /// (px, at scale 1). The same rule along each axis: a picture no bigger than the viewport has nowhere to have been dragged to, so its pan goes to
    /// zero — which is what puts it back in the middle; a larger one may be panned until its edge reaches the viewport's edge and no further, so a
    /// drag can reach a corner and cannot leave the picture holding less than the whole of the window.
    /// </summary>
    public static Zoom Settled(Zoom zoom, double viewportWidth, double viewportHeight, double contentWidth, double contentHeight)
    {
        // Scale is clamped here too, so a state built outside Scaled still settles inside
        // Fit..Most.
        var scale = double.IsFinite(zoom.Scale) ? Math.Clamp(zoom.Scale, Fit, Most) : Fit;
        return new Zoom(scale,
            Held(zoom.PanX, viewportWidth, contentWidth * scale),
            Held(zoom.PanY, viewportHeight, contentHeight * scale));
    }

    /// <summary>
    /// One axis of the above: the extent by which a picture of <paramref name="drawn"/> px in a viewport of <paramref name="viewport"/> px may have
    /// been dragged — half the difference either way — with <paramref name="pan"/> pressed against it.
    /// </summary>
    private static double Held(double pan, double viewport, double drawn)
    {
        // Any non-finite measure gives zero, which centres the picture rather than carrying NaN
        // into the layout.
        if (!double.IsFinite(pan) || !double.IsFinite(viewport) || !double.IsFinite(drawn))
        {
            return 0;   // what is left when there is nothing to measure against
        }

        // Example: 1200 px drawn in an 800 px viewport may be panned 200 px either way; 600 px
        // drawn gives zero, so the picture sits centred.
        var reach = Math.Max(0, (drawn - viewport) / 2);
        return Math.Clamp(pan, -reach, reach);
    }
}
