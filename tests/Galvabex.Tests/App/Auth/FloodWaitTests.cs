using Galvabex.App.Auth;
using Galvabex.Telegram;

namespace Galvabex.Tests.App.Auth;

public class FloodWaitTests
{
    [Fact]
    public void The_wait_is_read_in_digits_from_any_error_that_carries_it()
    {
        Assert.Equal("Telegram is limiting this number. Try again in 45 seconds.", AuthMessages.Explain(new TdlibException("FLOOD_WAIT_45")));
        // TDLib's other way, as it refuses a number after too many wrong codes: the wait rounded up to minutes.
        Assert.Equal("Telegram is limiting this number. Try again in 2 minutes.", AuthMessages.Explain(new TdlibException(429, "Too Many Requests: retry after 90")));
        Assert.Equal(5, FloodWait.SecondsOf(new InvalidOperationException("retry after 5")));
        Assert.Null(FloodWait.SecondsOf(new TdlibException("Too Many Requests: retry after soon")));
        Assert.Null(FloodWait.SecondsOf(null));
    }
}
