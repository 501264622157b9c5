using System;
using Galvabex.App.Localisation;

namespace Galvabex.App.Auth;

/// <summary>The wait the intro counts down — the code permits another request only once it's spent.</summary>
/// <remarks>
/// Telegram says how long from the moment a request arrives, and this is that wait against the
/// clock: started again where a request is made, ticked once a second while the step is in front,
/// stopped where it leaves.
/// </remarks>
public static class Countdown
{
    /// <summary>The step's timer, once per second.</summary>
    public const int TickMilliseconds = 1000;

    /// <summary>Seconds still to wait.</summary>
    /// <remarks>
    /// Rounded up while time remains: a wait still shown as a full second must not be offered as
    /// an action, and the first tick must never be mistaken for the end of the wait.
    /// </remarks>
    public static int RemainingSeconds(DateTimeOffset startedAt, int timeoutSeconds, DateTimeOffset now)
    {
        // No timeout means nothing to wait for.
        if (timeoutSeconds <= 0)
        {
            return 0;
        }

        var remaining = startedAt.AddSeconds(timeoutSeconds) - now;

        // Rounded up: 0.2 seconds left still shows as 1, so the link appears only once the wait is
        // truly over.
        return remaining <= TimeSpan.Zero ? 0 : (int)Math.Ceiling(remaining.TotalSeconds);
    }

    /// <summary>Whether the wait is over — a second is kept for as long as any of it remains.</summary>
    public static bool Elapsed(DateTimeOffset startedAt, int timeoutSeconds, DateTimeOffset now)
    {
        // True only when nothing of the wait remains, rounded as in RemainingSeconds.
        return RemainingSeconds(startedAt, timeoutSeconds, now) == 0;
    }

    /// <summary>The wait as minutes and seconds — <c>1:05</c>, <c>0:30</c>.</summary>
    public static string Clock(int seconds)
    {
        // Negative seconds show as 0:00.
        var total = Math.Max(0, seconds);

        // Seconds are always two digits: 65 becomes 1:05.
        return string.Create(Strings.Culture, $"{total / 60}:{total % 60:00}");
    }
}
