namespace Galvabex.App.Gallery;

/// <summary>
/// The video bar's arithmetic: how wide its panel is for the frame, which speaker it shows, and how the seek slider's
/// steps and the video's time map onto each other.
/// </summary>
public static class ControlBarGeometry
{
    /// <summary>The widest the panel grows on a large frame.</summary>
    private const double Widest = 720;

    /// <summary>The room kept clear either side of the panel.</summary>
    private const double Side = 24;

    /// <summary>The panel's width: the frame less its sides, never wider than <see cref="Widest"/>.</summary>
    public static double PanelWidth(double available)
        => double.IsFinite(available) ? Math.Clamp(available - (2 * Side), 0, Widest) : Widest;

    /// <summary>The speaker for a level from 0 to 1: silent at nothing or muted, then a wave a third.</summary>
    public static SpeakerLevel Speaker(double level, bool muted)
    {
        if (muted || !(level > 0))
        {
            return SpeakerLevel.Silent;
        }

        return level < 1d / 3 ? SpeakerLevel.Low : level < 2d / 3 ? SpeakerLevel.Medium : SpeakerLevel.High;
    }

    /// <summary>The time a slider value stands for, on a slider of <paramref name="steps"/> steps.</summary>
    public static TimeSpan SeekTime(double value, TimeSpan duration, int steps)
    {
        if (steps <= 0 || duration <= TimeSpan.Zero || !double.IsFinite(value))
        {
            return TimeSpan.Zero;
        }

        return duration * Math.Clamp(value / steps, 0, 1);
    }

    /// <summary>The slider value for a time, on a slider of <paramref name="steps"/> steps.</summary>
    public static double SeekValue(TimeSpan position, TimeSpan duration, int steps)
    {
        if (steps <= 0 || duration <= TimeSpan.Zero)
        {
            return 0;
        }

        return Math.Clamp(position / duration, 0, 1) * steps;
    }
}
