namespace Galvabex.App.Gallery;

/// <summary>
/// Turns mouse-wheel travel into whole notches, banking what is left over for the next turn.
/// A turn against the banked direction drops what was banked.
/// </summary>
public static class WheelStep
{
    /// <summary>Desktop's wheel step.</summary>
    public const int Notch = 120;

    /// <param name="banked">What the gesture had banked so far.</param>
    /// <param name="delta">This turn.</param>
    /// <returns>How many notches to act on this time and what to bank for the next — a reversed
    /// gesture means what it said, not the remainder of the one before.</returns>
    public static (int Notches, int Banked) Add(int banked, int delta)
    {
        // A turn against the banked travel throws the bank away. With 60 banked and a delta of
        // -120, the result is one notch and nothing banked, not a travel of -60.
        if (banked is not 0 && delta is not 0 && Math.Sign(banked) != Math.Sign(delta))
        {
            banked = 0;
        }

        int travel = banked + delta;
        // Integer division truncates toward zero, so the remainder keeps the sign of the travel. A
        // travel of 300 gives 2 notches with 60 banked.
        int notches = travel / Notch;
        // The notch count is negated, so wheel travel of +120 acts as -1.
        return (Notches: -notches, Banked: travel - (notches * Notch));
    }
}
