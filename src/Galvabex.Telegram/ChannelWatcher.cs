using System.Threading.Channels;
using Galvabex.Data.Repositories;
using TdLib;

namespace Galvabex.Telegram;

/// <summary>
/// Keeps the local catalog current by listening to <see cref="TelegramClient.Updates"/>
/// instead of walking the channel's history on every launch.
/// </summary>
/// <remarks>
/// New messages in the channel are recorded through the same parse as the backfill walk.
/// Permanently deleted message ids are queued and checked in batches with
/// <see cref="TdApi.GetMessages"/>: only links whose message is no longer returned are marked
/// as gone from the cloud.
/// </remarks>
public sealed class ChannelWatcher
{
    private readonly TelegramClient _client;
    private readonly ChannelReader _reader;
    private readonly MediaRepository _media;

    // Unbounded and single-reader: deletions arrive in bursts and the verifier is the only
    // consumer.
    private readonly Channel<long> _pending = Channel.CreateUnbounded<long>(
        new UnboundedChannelOptions { SingleReader = true });

    private long _recorded;
    private long _skipped;
    private long _queued;
    private long _unlinked;
    private long _survived;

    /// <summary>Deleted ids sent to <see cref="TdApi.GetMessages"/> per request.</summary>
    public const int VerifyBatch = 100;

    public ChannelWatcher(TelegramClient client, ChannelReader reader, MediaRepository media)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        _media = media ?? throw new ArgumentNullException(nameof(media));
    }

    public long Recorded => Interlocked.Read(ref _recorded);
    public long Skipped => Interlocked.Read(ref _skipped);
    public long Queued => Interlocked.Read(ref _queued);
    public long Unlinked => Interlocked.Read(ref _unlinked);
    public long Survived => Interlocked.Read(ref _survived);

    /// <summary>
    /// Walks the live stream until it ends, then waits for the verifier to drain.
    /// </summary>
    public async Task WatchAsync(long chatId, CancellationToken cancellationToken)
    {
        // The verifier starts before the first update, so deletions are consumed while the stream
        // is still running.
        var verifier = VerifyLoopAsync(chatId, cancellationToken);

        try
        {
            await foreach (var update in _client.Updates(cancellationToken).ConfigureAwait(false))
            {
                await HandleAsync(chatId, update, cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            // Closing the queue ends the verifier, and awaiting it keeps the shared client
            // from being disposed around a still-running GetMessages.
            _pending.Writer.TryComplete();
            await verifier.ConfigureAwait(false);
        }
    }

    private async Task HandleAsync(long chatId, TdApi.Update update, CancellationToken cancellationToken)
    {
        switch (update)
        {
            case TdApi.Update.UpdateNewMessage { Message: { } message }
                when message.ChatId == chatId:
                // Goes through the same parse as the backfill walk.
                await RecordAsync(message, cancellationToken).ConfigureAwait(false);
                break;

            // Only permanent deletions that did not come from cache eviction are queued, so a
            // message that simply dropped out of the local cache never leads to a check.
            case TdApi.Update.UpdateDeleteMessages { IsPermanent: true, FromCache: false } deletion
                when deletion.ChatId == chatId:
                foreach (var id in deletion.MessageIds ?? [])
                {
                    Interlocked.Increment(ref _queued);
                    // On an unbounded channel TryWrite fails only after the writer has completed,
                    // and that happens only once the update loop has ended.
                    _pending.Writer.TryWrite(id);
                }
                break;
        }
    }

    private async Task RecordAsync(TdApi.Message message, CancellationToken cancellationToken)
    {
        if (CloudFile.From(message) is not { } file)
        {
            return;
        }

        if (await _reader.RecordAsync(file, cancellationToken).ConfigureAwait(false))
        {
            Interlocked.Increment(ref _recorded);
        }
        else
        {
            Interlocked.Increment(ref _skipped);
        }
    }

    /// <summary>
    /// Drains the queue in batches of up to <see cref="VerifyBatch"/> ids, one
    /// <c>GetMessages</c> request per batch.
    /// </summary>
    private async Task VerifyLoopAsync(long chatId, CancellationToken cancellationToken)
    {
        var batch = new List<long>(VerifyBatch);

        try
        {
            // WaitToReadAsync returns false only after the writer has completed and the queue is
            // empty, so ids queued before shutdown are still verified.
            while (await _pending.Reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
            {
                batch.Clear();

                // Takes only the ids already waiting, up to VerifyBatch, so a burst of 250
                // deletions goes out as three requests of 100, 100 and 50.
                while (batch.Count < VerifyBatch && _pending.Reader.TryRead(out var id))
                {
                    batch.Add(id);
                }

                if (batch.Count > 0)
                {
                    await VerifyAsync(chatId, batch, cancellationToken).ConfigureAwait(false);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // The watcher is shutting down mid-batch — nothing left to confirm.
        }
    }

    private async Task VerifyAsync(long chatId, IReadOnlyList<long> messageIds, CancellationToken cancellationToken)
    {
        // Deleted ids that map to no stored link need no request at all, so the lookup is skipped
        // when nothing is affected.
        var affected = await _media.LinksForMessagesAsync(messageIds, cancellationToken).ConfigureAwait(false);
        if (affected.Count == 0)
        {
            return;
        }

        // One round trip for the whole batch.
        TdApi.Messages response;
        try
        {
            response = await _client.SendAsync<TdApi.Messages>(new TdApi.GetMessages
            {
                ChatId = chatId,
                MessageIds = [.. messageIds],
            }, cancellationToken).ConfigureAwait(false);
        }
        catch (TdlibException)
        {
            // A failed lookup decides nothing, so no link is marked gone.
            return;
        }

        var alive = new HashSet<long>();
        // GetMessages can put null entries in the array for messages it cannot find, so nulls are
        // skipped rather than treated as alive.
        foreach (var message in response.Messages_ ?? [])
        {
            if (message is not null)
            {
                alive.Add(message.Id);
            }
        }

        // A link counts as gone only when its message id is missing from the reply; ids TDLib
        // still returns leave their links alone.
        var deadIds = affected
            .Where(link => !alive.Contains(link.MessageId))
            .Select(link => link.Id)
            .ToArray();

        // Every affected link that is not dead is counted as survived, so Survived plus the dead
        // ids always adds up to the links found for the batch.
        Interlocked.Add(ref _survived, affected.Count - deadIds.Length);

        if (deadIds.Length == 0)
        {
            return;
        }

        var unlinked = await _media
            .MarkCloudGoneAsync(deadIds, cancellationToken)
            .ConfigureAwait(false);

        // This adds the count that MarkCloudGoneAsync returns, which need not match
        // deadIds.Length.
        Interlocked.Add(ref _unlinked, unlinked);
    }
}
