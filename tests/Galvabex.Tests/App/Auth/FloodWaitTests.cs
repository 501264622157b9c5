using Galvabex.App.Auth;
using Galvabex.Telegram;

namespace Galvabex.Tests.App.Auth;

public class FloodWaitTests
{
    [Fact]
    public void The_wait_is_read_from_either_way_telegram_writes_it()
    {
        Assert.Equal(73, FloodWait.SecondsOf(new TdlibException("Too Many Requests: retry after 73")));
        Assert.Equal(420, FloodWait.SecondsOf(new TdlibException("FLOOD_WAIT_420")));
        // Any exception that carries it, not only TDLib's.
        Assert.Equal(5, FloodWait.SecondsOf(new InvalidOperationException("retry after 5")));
    }

    [Fact]
    public void An_error_that_is_no_flood_wait_has_no_wait()
    {
        Assert.Null(FloodWait.SecondsOf(new TdlibException("PHONE_CODE_INVALID")));
        Assert.Null(FloodWait.SecondsOf(new TdlibException("Too Many Requests: retry after soon")));
        Assert.Null(FloodWait.SecondsOf(null));
    }
}
