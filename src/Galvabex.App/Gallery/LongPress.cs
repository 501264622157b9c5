namespace Galvabex.App.Gallery;

/// <summary>The reading of a press that is held in place</summary>
/// <remarks>No WinUI here, only the arithmetic of the gesture</remarks>
public static class LongPress
{
    /// <summary>Long enough to mean something and short enough not to be a wait</summary>
    public static readonly TimeSpan Hold = TimeSpan.FromMilliseconds(400);

    /// <summary>How far a press may stray before it stops counting as a hold</summary>
    /// <remarks>Device independent, so the same on every machine</remarks>
    public const double Slack = 8;

    /// <summary>Whether a pointer has travelled far enough from where it went down</summary>
    /// <param name="fromX">Where it went down, x</param>
    /// <param name="fromY">Where it went down, y</param>
    /// <param name="toX">Where it is now, x</param>
    /// <param name="toY">Where it is now, y</param>
    /// <remarks>
    /// The squared distance is compared to the square of <see cref="Slack" />, so no
    /// <see cref="Math.Sqrt(double)" /> is needed
    /// </remarks>
    public static bool Escaped(double fromX, double fromY, double toX, double toY)
    {
        var dx = toX - fromX;
        var dy = toY - fromY;

        // With Slack 8 the limit is 64, so a move of 6 across and 6 down (72) escapes, while 5 and
        // 5 (50) does not.
        return (dx * dx) + (dy * dy) > (Slack * Slack);
    }

    /// <summary>Whether a press that is still being held should be reported as a hold</summary>
    public static bool Selects(TimeSpan held, double fromX, double fromY, double toX, double toY)
        => held >= Hold && Escaped(fromX, fromY, toX, toY) is false;
}
