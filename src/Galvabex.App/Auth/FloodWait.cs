using System.Globalization;
using Galvabex.Telegram;

namespace Galvabex.App.Auth;

/// <summary>
/// Telegram's "not now": how many seconds it wants left alone, read from the error that said so.
/// </summary>
public static class FloodWait
{
    /// <summary>
    /// The two ways the wait is written: TDLib's "Too Many Requests: retry after N", and the
    /// server's own FLOOD_WAIT_N.
    /// </summary>
    private static readonly string[] Markers = ["retry after ", "FLOOD_WAIT_"];

    /// <summary>The seconds to wait, or null when the error is not a flood wait.</summary>
    public static int? SecondsOf(Exception? error)
    {
        // TDLib's own text where there is one; any other error by its message.
        var message = error is TdlibException { ErrorMessage.Length: > 0 } tdlib ? tdlib.ErrorMessage : error?.Message;
        if (string.IsNullOrEmpty(message))
        {
            return null;
        }

        foreach (var marker in Markers)
        {
            var at = message.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                continue;
            }

            var start = at + marker.Length;
            var end = start;
            while (end < message.Length && char.IsAsciiDigit(message[end]))
            {
                end++;
            }

            if (int.TryParse(message.AsSpan(start, end - start), NumberStyles.None, CultureInfo.InvariantCulture, out var seconds))
            {
                return seconds;
            }
        }

        return null;
    }
}
