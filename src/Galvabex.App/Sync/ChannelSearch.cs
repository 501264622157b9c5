namespace Galvabex.App.Sync;

using Galvabex.App.Localisation;

/// <summary>
/// The words the window shows while a chat list is being walked for a
/// channel to connect to, and the small decisions about showing them.
/// <para>
/// The list arrives in chunks, and without these the view says nothing at
/// all until one is finished. Said plainly because "Syncing" is the wrong
/// word here: nothing in the library is being read, and there may not be
/// one yet.
/// </para>
/// </summary>
public static class ChannelSearch
{
    /// <summary>Before the list is coming: reading which chats there are.</summary>
    public static string Looking => Strings.Of(Text.LookingForStorageChannel);

    /// <summary>
    /// Before the first chunk: the list is coming, but nothing of it is
    /// here yet.
    /// </summary>
    public static string Walking => Strings.Of(Text.LookingThroughChats);

    /// <summary>What is said when a walk ends having found nothing.</summary>
    public static string Nothing => Strings.Of(Text.NoStorageChannelInAccount);

    /// <summary>
    /// What a walk ends on when there is a channel to choose and no choice
    /// has been made yet.
    /// </summary>
    public static string Choosing => Strings.Of(Text.ChooseWhichChannel);

    /// <summary>
    /// What replaces <see cref="Choosing"/> once the choice has been
    /// answered: the same walk, waiting on the user's own choice.
    /// </summary>
    public static string Declined => Strings.Of(Text.WaitingForChannelChoice);

    /// <summary>
    /// One chunk's count, for the detail line. With the whole number of
    /// chats when TDLib has given one, so the page reads "1,240 of 3,118
    /// chats" rather than "1,240 chats".
    /// <para>
    /// Channels are passed over when there are none to count.
    /// </para>
    /// </summary>
    public static string Progress(int chats, int channels, int total = 0)
    {
        // No chats yet reads as still walking, whatever the channel and total counts say.
        if (chats <= 0) return Walking;
        // A total of zero means TDLib gave no figure, so the wording without "of" is used.
        bool known = total > 0;
        // With no channel found yet, only the chats are counted.
        if (channels <= 0)
            return known
                ? Strings.Format(Text.ChatsOfTotal, chats, total)
                : Strings.Format(Text.ChatsSoFar, chats);

        // The plural form follows the channel count, not the chat count: 1,240 of 3,118 chats with
        // 1 channel takes the "one" wording.
        return known
            ? Strings.PluralFormat(
                channels, Text.ChatsOfTotalChannelsOne, Text.ChatsOfTotalChannelsFew,
                Text.ChatsOfTotalChannelsMany, chats, total, channels)
            : Strings.PluralFormat(
                channels, Text.ChatsSoFarChannelsOne, Text.ChatsSoFarChannelsFew,
                Text.ChatsSoFarChannelsMany, chats, channels);
    }

    /// <summary>
    /// How long a progress wording has to stay before another one is worth
    /// the repaint.
    /// <para>
    /// Chunks can come back faster than the eye can follow, so putting every
    /// one of them on the screen renders numbers nobody could read.
    /// </para>
    /// </summary>
    public static readonly TimeSpan MinimumGap = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Whether a new wording is worth showing: it differs from what the page
    /// says, and the one shown has stood at least <see cref="MinimumGap"/>.
    /// </summary>
    public static bool Worth(string line, string shown, TimeSpan since) =>
        !string.Equals(line, shown, StringComparison.Ordinal) && since >= MinimumGap;

    /// <summary>What a finished walk's found number means.</summary>
    public static SyncStatus Outcome(int candidateCount, bool answered) => candidateCount > 0
        ? answered ? new SyncStatus(Declined, false) : new SyncStatus(Choosing, true)
        : new SyncStatus(Nothing, false);
}
