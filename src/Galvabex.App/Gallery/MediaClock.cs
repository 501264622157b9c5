using System.Globalization;

namespace Galvabex.App.Gallery;

/// <summary>How a media position and length are shown as a clock</summary>
public static class MediaClock
{
    /// <summary>A position as whole seconds, rounded down</summary>
    public static string Elapsed(TimeSpan position)
    {
        return Clock(WholeSecondsDown(position));
    }

    /// <summary>The time left from the position to the end of the length</summary>
    /// <remarks>What is left is rounded up, so it reaches zero at the end</remarks>
    public static string Remaining(TimeSpan position, TimeSpan duration)
    {
        // For a 10.2 s clip at position 10.1 s, 0.1 s rounds up to 1 second; at or past the end
        // nothing is left, never a negative time.
        var left = WholeSecondsUp(duration - position);

        return "-" + Clock(Math.Max(0, left));
    }

    /// <summary>A length as a clock</summary>
    /// <param name="seconds">Length in seconds; negative values show as zero</param>
    /// <returns><c>MM:SS</c>, or <c>H:MM:SS</c> from an hour on</returns>
    public static string Length(int seconds)
    {
        return Clock(WholeSecondsUp(TimeSpan.FromSeconds(Math.Max(0, seconds))));
    }

    private static string Clock(long seconds)
    {
        var hours = seconds / 3600;
        // Minutes wrap at 60 only when hours are shown, so 3725 seconds reads 1:02:05.
        var minutes = (seconds / 60) % 60;
        var secs = seconds % 60;

        return hours > 0
            ? string.Create(CultureInfo.InvariantCulture, $"{hours}:{minutes:00}:{secs:00}")
            : string.Create(CultureInfo.InvariantCulture, $"{minutes:00}:{secs:00}");
    }

    private static long WholeSecondsDown(TimeSpan span)
    {
        return span <= TimeSpan.Zero
            ? 0
            : span.Ticks / TimeSpan.TicksPerSecond;
    }

    private static long WholeSecondsUp(TimeSpan span)
    {
        return span <= TimeSpan.Zero
            ? 0
            : ((span.Ticks - 1) / TimeSpan.TicksPerSecond) + 1;
    }
}
