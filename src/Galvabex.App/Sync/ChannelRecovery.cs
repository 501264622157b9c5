using Galvabex.Telegram;

namespace Galvabex.App.Sync;

/// <summary>
/// Whether an error says that a channel the cache still names no longer
/// exists: a 400 reply whose message says the chat was not found, as
/// opposed to a channel that is merely unreachable.
/// </summary>
public static class ChannelRecovery
{
    public const int NotFoundCode = 400;

    /// <summary>The messages TDLib gives for a chat it does not know.</summary>
    private static readonly string[] NotFoundMessages = ["Chat not found", "CHAT_NOT_FOUND"];

    /// <summary>
    /// Both the code and the wording must match; a 400 with any other message counts as a channel
    /// that is only unreachable, and the cache keeps it.
    /// </summary>
    public static bool ForgetsTheChannel(Exception error) => error is TdlibException
    {
        // The message is compared exactly and case-sensitively, so both spellings TDLib uses are
        // listed.
        Code: NotFoundCode
    } exception && NotFoundMessages.Contains(exception.ErrorMessage, StringComparer.Ordinal);
}
