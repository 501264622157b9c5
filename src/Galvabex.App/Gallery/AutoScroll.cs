namespace Galvabex.App.Gallery;

/// <summary>
/// The pace of a middle-button scroll, in the manner of browsers: still while the pointer stays near where the press
/// came down, then faster the farther it goes.
/// </summary>
public static class AutoScroll
{
    /// <summary>How far the pointer may wander from the press before anything moves.</summary>
    private const double Still = 16;

    /// <summary>Pixels a second for every pixel past <see cref="Still"/>.</summary>
    private const double Pace = 6;

    /// <summary>How far to scroll for the time since the last frame: signed as the pointer's distance from the press.</summary>
    public static double StepFor(double distance, TimeSpan elapsed)
    {
        var beyond = Math.Abs(distance) - Still;
        if (beyond <= 0 || elapsed <= TimeSpan.Zero || !double.IsFinite(distance))
        {
            return 0;
        }

        return Math.Sign(distance) * beyond * Pace * elapsed.TotalSeconds;
    }
}
