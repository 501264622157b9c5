using Galvabex.Protocol;
using TdLib;
using static TdLib.TdApi;

namespace Galvabex.Telegram;

/// <summary>
/// Discovers candidate storage channels from the operator's own chat list,
/// <b>without</b> asking them to pick one or to paste a join link.
/// </summary>
/// <remarks>
/// <para>Every supergroup the operator is a member of is examined: its recent
/// messages are run through <see cref="LooksLikeOurs"/>. A chat that
/// carries several Galvabex volumes is a <b>candidate</b>, not an answer — the
/// client never names the storage channel from this alone (the
/// establish-not-trust rule). Selection of, and binding to, a specific chat is
/// the hosting application's decision to confirm.</para>
/// <para>Reading another chat's messages requires that chat to be open. Each
/// chat is opened, sampled and closed individually; a chat that refuses to
/// open is skipped rather than failing the whole search.</para>
/// </remarks>
public sealed partial class StorageChannelFinder
{
    private const int SampleSize = 20;
    private const int ChatLimit = 500;

    private readonly TelegramClient _client;

    public StorageChannelFinder(TelegramClient client)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
    }

    /// <summary>
    /// What the most recent search looked at, of how many. Kept so an empty
    /// result can say <i>how</i> empty — which is the difference between "no
    /// channel on this account" and "the account has no chats yet".
    /// </summary>
    public SearchReport? LastSearch { get; private set; }

    /// <summary>
    /// Every supergroup the most recent search examined, whether or not it
    /// carried anything recognisable.
    /// </summary>
    public IReadOnlyList<StorageChannelCandidate> Examined { get; private set; } = [];

    /// <summary>
    /// Returns the operator's candidate storage channels, sure ones first.
    /// Empty when nothing on the account carries a Galvabex chunk — which is
    /// an ordinary outcome on a fresh account.
    /// </summary>
    public Task<IReadOnlyList<StorageChannelCandidate>> FindAsync(
        CancellationToken cancellationToken = default) => FindAsync(null, cancellationToken);

    /// <summary>
    /// As <see cref="FindAsync(CancellationToken)"/>, reporting progress as
    /// each chat is examined. A search that opens every chat in turn is not
    /// instant, and a silent pause reads as a hang.
    /// </summary>
    public Task<IReadOnlyList<StorageChannelCandidate>> FindAsync(
        IProgress<SearchReport>? progress,
        CancellationToken cancellationToken = default) =>
        FindAsync(progress, stopAtFirstSure: false, cancellationToken);

    /// <summary>
    /// As <see cref="FindAsync(IProgress{SearchReport}, CancellationToken)"/>,
    /// optionally stopping at the <b>first</b> unmistakable candidate. A
    /// startup that only needs what to read from does not need a survey of
    /// every chat on the account, most of which are groups and channels with
    /// nothing of ours in them.
    /// </summary>
    public async Task<IReadOnlyList<StorageChannelCandidate>> FindAsync(
        IProgress<SearchReport>? progress,
        bool stopAtFirstSure,
        CancellationToken cancellationToken = default)
    {
        var candidates = new List<StorageChannelCandidate>();
        var examined = new List<StorageChannelCandidate>();
        var chats = 0;
        var channels = 0;
        var messages = 0;
        var chatIds = await LoadChatIdsAsync(cancellationToken).ConfigureAwait(false);
        var total = chatIds.Count;
        // Chats are walked in the order GetChats returns them, and only up to ChatLimit of them.
        // The counters passed to progress reports only grow, so a later report never shows fewer
        // chats than an earlier one.
        foreach (var chatId in chatIds)
        {
            chats++;
            var candidate = await ExamineAsync(chatId, cancellationToken).ConfigureAwait(false);
            // Null covers non-supergroups and chats that could not be read or opened. They count
            // toward ChatsSeen but not ChannelsExamined, which keeps "saw chats" distinct from
            // "examined channels".
            if (candidate is null)
            {
                progress?.Report(new SearchReport(chats, channels, messages, total));
                continue;
            }

            channels++;
            messages += candidate.Sampled;
            examined.Add(candidate);
            progress?.Report(new SearchReport(chats, channels, messages, total));

            // A supergroup with nothing recognisable still goes into Examined, but it is never
            // offered as a candidate.
            if (candidate.Recognised <= 0)
            {
                continue;
            }

            candidates.Add(candidate);
            // An early stop returns only this one candidate, unsorted. Examined then holds only
            // the chats walked so far, not the whole account.
            if (stopAtFirstSure && candidate.IsUnmistakable)
            {
                LastSearch = new SearchReport(chats, channels, messages, total);
                Examined = examined;
                return [candidate];
            }
        }

        // Set only after a full walk or an early stop. If an exception or cancellation ends the
        // walk, the previous search's LastSearch and Examined stay in place.
        LastSearch = new SearchReport(chats, channels, messages, total);
        Examined = examined;
        return
        [
            .. candidates
                .OrderByDescending(c => c.Confidence)
                .ThenByDescending(c => c.Recognised)
        ];
    }

    /// <summary>
    /// What a search walked, of how many — counted so that "this account has no
    /// Galvabex channel" can never be the same outcome as "this account has no
    /// chats the finder could see".
    /// </summary>
    public sealed record SearchReport(int ChatsSeen, int ChannelsExamined, int MessagesSampled, int ChatsToSee = 0);

    /// <summary>
    /// The chat ids of everything on the account. <c>LoadChats</c> only fires
    /// update events, so it is primed first — otherwise the very first search
    /// after start sees an empty cache and reports an empty account.
    /// </summary>
    private async Task<IReadOnlyList<long>> LoadChatIdsAsync(CancellationToken cancellationToken)
    {
        try
        {
            // If LoadChats fails with any code other than 404, the search fails. Only the "already
            // loaded" answer is ignored.
            await _client.SendAsync<Ok>(new LoadChats { Limit = ChatLimit }, cancellationToken).ConfigureAwait(false);
        }
        catch (TdlibException ex) when (ex.Code == 404)
        {
            // The whole list is already loaded.
        }

        // This is capped at ChatLimit (500), so on a larger account chats past the first 500 are
        // never examined.
        var chats = await _client.SendAsync<Chats>(
            new GetChats { Limit = ChatLimit }, cancellationToken).ConfigureAwait(false);
        return chats.ChatIds;
    }

    /// <summary>
    /// Opens one chat, samples it, and closes it again — whatever happens in
    /// the middle.
    ///
    /// <para>A chat that cannot be read or opened is not a supergroup the
    /// search can establish anything about, so it is skipped and the walk goes
    /// on. A refused close is ignored as well.</para>
    /// </summary>
    private async Task<StorageChannelCandidate?> ExamineAsync(long chatId, CancellationToken cancellationToken)
    {
        Chat chat;
        try
        {
            chat = await _client.SendAsync<Chat>(new GetChat { ChatId = chatId }, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (TdlibException)
        {
            // Only TDLib refusals are swallowed. Cancellation and other exceptions still propagate
            // out of the search.
            return null;
        }

        if (chat.Type is not ChatType.ChatTypeSupergroup)
        {
            return null;
        }

        Message[] sample;
        try
        {
            // The chat is opened before its history is read, because another chat's messages
            // cannot be read otherwise.
            await _client.SendAsync<Ok>(new OpenChat { ChatId = chatId }, cancellationToken).ConfigureAwait(false);
            sample = await SampleHistoryAsync(chatId, chat, cancellationToken).ConfigureAwait(false);
        }
        catch (TdlibException)
        {
            return null;
        }
        finally
        {
            try
            {
                // CancellationToken.None is used so that a cancelled search still closes the chat
                // it opened, instead of leaving it open.
                await _client.SendAsync<Ok>(new CloseChat { ChatId = chatId }, CancellationToken.None)
                    .ConfigureAwait(false);
            }
            catch (TdlibException)
            {
                // Nothing useful to do if the close itself is refused.
            }
        }

        var sampled = sample.Length;
        // This counts only within the sample, so a chat with 30 of our messages, only 20 of which
        // are recent, scores 20 at most (or 21 when the newest is prepended).
        var recognised = sample.Count(LooksLikeOurs);
        return new StorageChannelCandidate(
            chatId, chat.Title ?? string.Empty, sampled, recognised,
            IsOwnedByThisAccount: await IsOwnedByThisAccountAsync(chat, cancellationToken).ConfigureAwait(false));
    }

    /// <summary>Reads the chat's recent history, newest first.</summary>
    /// <remarks>
    /// A freshly opened chat may not have its history cached yet, so the read
    /// is repeated a few times, pausing in between, until a full sample comes
    /// back or a repeat brings nothing more. The chat's latest message is
    /// prepended when the sample did not already reach it.
    /// </remarks>
    private async Task<Message[]> SampleHistoryAsync(long chatId, Chat chat, CancellationToken cancellationToken)
    {
        var best = Array.Empty<Message>();
        // There are at most four reads with a pause before each retry, so the worst case is three
        // ColdCache.Settle delays per chat.
        for (var attempt = 0; attempt < 4; attempt++)
        {
            if (attempt > 0)
            {
                await Task.Delay(ColdCache.Settle, cancellationToken).ConfigureAwait(false);
            }

            var history = await _client.SendAsync<Messages>(
                new GetChatHistory
                {
                    ChatId = chatId,
                    FromMessageId = 0,
                    Offset = 0,
                    Limit = SampleSize,
                    OnlyLocal = false
                },
                cancellationToken).ConfigureAwait(false);
            var page = history.Messages_ ?? Array.Empty<Message>();
            // Only a strictly longer page replaces the best one. If a later read comes back
            // shorter, the earlier, longer sample is kept.
            var grew = page.Length > best.Length;
            if (grew)
            {
                best = page;
            }

            // Stop once a full page has arrived, or once a retry added nothing. For example, reads
            // of 5 and then 5 stop after the second attempt, while reads of 5 then 12 go on to a
            // third.
            if (best.Length >= SampleSize || (!grew && attempt > 0))
            {
                break;
            }
        }

        var newest = chat.LastMessage;
        // Messages are matched by Id. The result can therefore hold SampleSize + 1 messages, and
        // an empty history with a known last message yields just that one.
        if (newest is not null && !best.Any(m => m.Id == newest.Id))
        {
            return [newest, .. best];
        }

        return best;
    }

    /// <summary>
    /// Whether the message is a Galvabex upload: a file whose caption gives the key the
    /// catalogue would store it under.
    /// </summary>
    public static bool LooksLikeOurs(Message message) =>
        CloudFile.From(message) is { } file
        && MediaProtocol.FromMessage(file.IsMedia, file.FileName, CaptionOf(message)) is not null;

    /// <summary>The caption of a document, photo or video message, if any.</summary>
    private static string? CaptionOf(Message message) => message.Content switch
    {
        MessageContent.MessageDocument document => document.Caption?.Text,
        MessageContent.MessagePhoto photo => photo.Caption?.Text,
        MessageContent.MessageVideo video => video.Caption?.Text,
        _ => null
    };

    /// <summary>Whether this account created the supergroup.</summary>
    private async Task<bool> IsOwnedByThisAccountAsync(Chat chat, CancellationToken cancellationToken)
    {
        // The type is re-checked here so that the supergroup id can be taken from the pattern
        // match.
        if (chat.Type is not ChatType.ChatTypeSupergroup supergroup)
        {
            return false;
        }

        try
        {
            var info = await _client.SendAsync<Supergroup>(
                new GetSupergroup { SupergroupId = supergroup.SupergroupId }, cancellationToken).ConfigureAwait(false);
            // Only the creator status counts; administrators are reported as not owning the chat.
            return info.Status is ChatMemberStatus.ChatMemberStatusCreator;
        }
        catch (TdlibException)
        {
            return false;
        }
    }
}
