using Galvabex.Telegram;

namespace Galvabex.App.Sync;

using Galvabex.App.Localisation;

/// <summary>
/// What the whole-channel read shows of itself, and what its report says
/// afterwards. A read can fetch nothing for a long time - the first one an
/// account makes of a channel is that channel end to end - so the words for
/// the wait have to say that something is still happening.
/// Pure, for the same reason as the rest of this namespace: the words it
/// chooses can be tested without a window to read them from.
/// </summary>
public static class ChannelRead
{
    public static string Reading => Strings.Of(Text.ReadingChannel);

    /// <summary>
    /// Zero, or a negative count, shows the plain reading wording rather than "0 messages".
    /// </summary>
    public static string Progress(int messages) => messages <= 0
        ? Reading
        : Strings.Plural(messages, Text.ReadingChannelMessagesOne, Text.ReadingChannelMessagesFew, Text.ReadingChannelMessagesMany);

    public static string Interrupted => Strings.Of(Text.ChannelReadInterrupted);

    public static string CatchingUp => Strings.Of(Text.ChannelCatchingUp);

    /// <summary>
    /// What is said when there is nothing to add. While the cache is
    /// behind, <see cref="Outcome"/> says it is catching up instead.
    /// </summary>
    public static string UpToDate => Strings.Of(Text.LibraryUpToDate);

    /// <summary>The committed ending, from its report.</summary>
    public static string Outcome(ChannelReadReport report)
    {
        ArgumentNullException.ThrowIfNull(report);
        // A stopped read says only that it was interrupted, whatever counts it gathered before it
        // stopped.
        if (report.Outcome == WalkOutcome.Failed) return Interrupted;
        // A cache still behind outranks the brake and the counts, since those describe a channel
        // not yet fully read.
        if (report.CacheWasBehind) return CatchingUp;
        if (report.BrakeTripped) return Strings.Format(Text.ChannelDeletionBrake, report.WouldVanish);
        return report.Added == 0 && report.Linked == 0
            ? UpToDate
            : Strings.Format(Text.ChannelReadCounts, report.Added, report.Linked);
    }
}
