using System.Diagnostics;

namespace Galvabex.Telegram;

/// <summary>What this part notes without stopping for it.</summary>
internal static class TelegramLog
{
    public static void ObserverFailed(Exception exception) =>
        Trace.TraceWarning("A sign-in state observer threw and was skipped: {0}", exception);
}
