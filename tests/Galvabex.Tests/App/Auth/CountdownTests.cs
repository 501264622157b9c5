/*
 * Checks how the countdown turns a start time and a timeout in seconds into whole seconds left, an
 * elapsed flag and an m:ss clock.
 */
using Galvabex.App.Auth;

namespace Galvabex.Tests.App.Auth;

public class CountdownTests
{
    private static readonly DateTimeOffset Start = DateTimeOffset.UnixEpoch;

    [Fact]
    public void The_wait_rounds_up_until_nothing_of_it_is_left()
    {
        Assert.Equal(60, Countdown.RemainingSeconds(Start, 60, Start));
        // 0.2 seconds remain, which rounds up to 1, so the wait is not yet elapsed.
        Assert.Equal(1, Countdown.RemainingSeconds(Start, 60, Start.AddSeconds(59.8)));
        Assert.False(Countdown.Elapsed(Start, 60, Start.AddSeconds(59.8)));
        Assert.True(Countdown.Elapsed(Start, 60, Start.AddSeconds(60)));
        // No timeout, nothing to wait for.
        Assert.Equal(0, Countdown.RemainingSeconds(Start, 0, Start));
    }

    [Fact]
    public void The_wait_reads_as_minutes_and_two_digit_seconds()
    {
        Assert.Equal("1:05", Countdown.Clock(65));
        Assert.Equal("0:30", Countdown.Clock(30));
        // A negative count clamps to zero.
        Assert.Equal("0:00", Countdown.Clock(-3));
    }
}
