using TdLib;

namespace Galvabex.Telegram;

/// <summary>
/// Reads a channel's history from its newest message backwards. This is the backfill a fresh
/// install needs, because the live <see cref="TelegramClient.Updates"/> stream starts at the
/// moment of subscription and knows nothing of what was posted before.
/// </summary>
/// <remarks>
/// A cold cache can answer <see cref="TdApi.GetChatHistory"/> with an empty page. An empty
/// page is therefore retried after a settle delay before it is taken as the end of the
/// history.
/// </remarks>
public sealed class ChannelWalk
{
    /// <summary>TDLib's documented maximum for <c>GetChatHistory.Limit</c>.</summary>
    public const int PageSize = 100;

    private readonly TelegramClient _client;
    private readonly TimeSpan _settle;

    public ChannelWalk(TelegramClient client)
        : this(client, ColdCache.Settle)
    {
    }

    /// <summary>For tests: lets a test use a shorter settle delay than
    /// <see cref="ColdCache.Settle"/>.</summary>
    internal ChannelWalk(TelegramClient client, TimeSpan settle)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _settle = settle;
    }

    /// <summary>
    /// Walks <paramref name="chatId"/> from its newest message backwards until the history
    /// runs out or <paramref name="stopAtMessageId"/> is reached.
    /// </summary>
    public Task<ChannelHistory> ReadAsync(long chatId, long? stopAtMessageId = null, CancellationToken cancellationToken = default)
        => ReadAsync(chatId, stopAtMessageId, progress: null, cancellationToken);

    /// <param name="progress">Optional per-page tally — total messages scanned so far.</param>
    public async Task<ChannelHistory> ReadAsync(long chatId, long? stopAtMessageId, IProgress<int>? progress, CancellationToken cancellationToken = default)
    {
        var files = new List<CloudFile>();
        var messageIds = new List<long>();
        // Zero asks TDLib for the newest messages; after the first page this always holds the
        // oldest id seen so far.
        var fromMessageId = 0L;
        while (true)
        {
            TdApi.Message[] page;
            try
            {
                page = await PageAsync(chatId, fromMessageId, cancellationToken).ConfigureAwait(false);
            }
            catch (TdlibException)
            {
                // A failed request still hands back whatever earlier pages gathered, marked Failed
                // so that a caller can tell a partial result from a complete one.
                return new ChannelHistory(files, messageIds, WalkOutcome.Failed);
            }

            // PageAsync has already waited out a cold cache, so an empty page here is the end
            // of the history.
            if (page.Length == 0)
            {
                return new ChannelHistory(files, messageIds, WalkOutcome.Exhausted);
            }

            foreach (var message in page)
            {
                // Ids at or below the cursor were recorded by an earlier walk, so the walk stops
                // there and leaves them out of the result.
                if (stopAtMessageId is { } stop && message.Id <= stop)
                {
                    // Report once more on the way out: the early return otherwise skips the
                    // per-page report below.
                    progress?.Report(messageIds.Count);
                    return new ChannelHistory(files, messageIds, WalkOutcome.ReachedCursor);
                }

                messageIds.Add(message.Id);

                if (CloudFile.From(message) is { } file)
                {
                    files.Add(file);
                }
            }

            progress?.Report(messageIds.Count);

            // Pages come newest first, so the last element is the oldest message and becomes the
            // next FromMessageId, which keeps the walk moving backwards.
            var oldest = page[^1].Id;

            // A page that does not move backwards would repeat forever.
            if (fromMessageId != 0 && oldest >= fromMessageId)
            {
                return new ChannelHistory(files, messageIds, WalkOutcome.Failed);
            }

            fromMessageId = oldest;
        }
    }

    /// <summary>
    /// Fetches one page, giving a cold cache time to fill rather than more requests.
    /// </summary>
    /// <remarks>
    /// An empty page is retried after the settle delay, up to three times, before it is
    /// returned as empty.
    /// </remarks>
    private async Task<TdApi.Message[]> PageAsync(long chatId, long fromMessageId, CancellationToken cancellationToken)
    {
        for (var attempt = 0; ; attempt++)
        {
            // A null message array counts as an empty page, so it goes through the same retry.
            var messages = (await _client.SendAsync<TdApi.Messages>(new TdApi.GetChatHistory
            {
                ChatId = chatId,
                FromMessageId = fromMessageId,
                Offset = 0,
                Limit = PageSize,
                OnlyLocal = false,
            }, cancellationToken).ConfigureAwait(false)).Messages_ ?? [];

            // Attempt runs from zero, so an empty page is sent four times in all, with three
            // settle delays, before it is returned as empty.
            if (messages.Length > 0 || attempt == 3)
            {
                return messages;
            }

            // Cancellation during the delay throws OperationCanceledException, which ReadAsync
            // does not catch.
            await Task.Delay(_settle, cancellationToken).ConfigureAwait(false);
        }
    }
}
