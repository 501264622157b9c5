using Galvabex.Data.Model;
using Galvabex.Data.Repositories;
using Galvabex.Protocol;
using TdLib;
using static TdLib.TdApi;

namespace Galvabex.Telegram;

/// <summary>
/// Reads a backup channel into the catalogue: the paged history walk plus a reconciliation sweep that
/// marks files gone that are no longer in the channel.
/// </summary>
public sealed class ChannelReader
{
    /// <summary>SettingsRepository key for the newest message of the last primary walk.</summary>
    public const string CursorKey = "walk_completed_through";

    /// <summary>
    /// The brake has a floor, not just a share: a small catalogue may lose up to this many files
    /// without tripping it.
    /// </summary>
    public const int BrakeFloor = 50;

    /// <summary>Unexplained vanished files may not exceed this share of the linked rows.</summary>
    public const double BrakeShare = 0.10;

    private static readonly SearchMessagesFilter[] FileFilters =
    [
        new SearchMessagesFilter.SearchMessagesFilterPhotoAndVideo(),
        new SearchMessagesFilter.SearchMessagesFilterDocument(),
    ];

    private readonly TelegramClient _client;
    private readonly MediaRepository _media;
    private readonly SettingsRepository _settings;
    private readonly DeletionJournal _deletions;
    private readonly ChannelWalk _walk;
    private long? _openedChat;

    public ChannelReader(TelegramClient client, MediaRepository media, SettingsRepository settings, DeletionJournal deletions)
        : this(client, media, settings, deletions, ColdCache.Settle)
    {
    }

    internal ChannelReader(TelegramClient client, MediaRepository media, SettingsRepository settings,
        DeletionJournal deletions, TimeSpan settle)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _media = media ?? throw new ArgumentNullException(nameof(media));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _deletions = deletions ?? throw new ArgumentNullException(nameof(deletions));
        _walk = new ChannelWalk(client, settle);
    }

    /// <summary>Reads the channel into the catalogue.</summary>
    /// <param name="fullRescan">Walk the whole channel even when we are up to date - the way to pick up
    /// a file that was retagged or re-captioned rather than added.</param>
    public Task<ChannelReadReport> ReadAsync(long chatId, bool fullRescan = false, CancellationToken cancellationToken = default) =>
        ReadAsync(chatId, fullRescan, null, cancellationToken);

    /// <summary>As the other overload; <paramref name="progress" /> is handed to the walk.</summary>
    public async Task<ChannelReadReport> ReadAsync(long chatId, bool fullRescan, IProgress<int>? progress,
        CancellationToken cancellationToken)
    {
        // Ensure the chat is open before any request names it.
        await EnsureOpenAsync(chatId, cancellationToken).ConfigureAwait(false);

        var cursor = await _settings.GetInt64Async(CursorKey, cancellationToken).ConfigureAwait(false);
        // Deletions this client made are withdrawn from what the walk saw, so they are not put back.
        var ours = await _deletions.AllAsync(cancellationToken).ConfigureAwait(false);

        var serverFiles = await ServerFileCountAsync(chatId, cancellationToken).ConfigureAwait(false);
        // Only a confirmed zero takes this path; a null count (the server could not be asked)
        // falls through to a normal walk.
        if (serverFiles is 0)
        {
            return await SweepOnlyAsync(cursor, ours, cancellationToken).ConfigureAwait(false);
        }

        var tip = await TipAsync(chatId, cancellationToken).ConfigureAwait(false);
        // A cursor above the channel's current newest message (or a channel with no newest message at
        // all) belongs to a history that is no longer the one on hand, so the whole channel is walked.
        var walkAll = fullRescan
            || (cursor is { } bookmark && tip.Known && (tip.Newest is not { } tipNewest || tipNewest < bookmark));

        // A null start asks the walk for the whole channel; otherwise it starts from the cursor.
        var walked = await _walk.ReadAsync(chatId, walkAll ? null : cursor, progress, cancellationToken).ConfigureAwait(false);
        // Withdrawing happens before the count check and before Build, so own deletions neither
        // inflate FilesSeen against the server count nor get written back as rows.
        var history = WithoutOurDeletions(walked, ours);

        // A walk that saw more than TDLib says the channel holds is a walk of a cache that was behind.
        // Reported, not banked: nothing is written for a page there is reason to doubt.
        if (serverFiles is { } known && history.Files.Count > known)
        {
            return new ChannelReadReport
            {
                Outcome = history.Outcome,
                FilesSeen = history.Files.Count,
                CacheWasBehind = true,
            };
        }

        var (updates, rows, skipped) = Build(history.Files);

        var linked = await _media.ApplyCloudBatchAsync(updates, rows, cancellationToken).ConfigureAwait(false);

        var sweep = await SweepAsync(history, walkAll, serverFiles, cursor, ours, cancellationToken)
                           .ConfigureAwait(false);

        // Any walk that did not fail moves the cursor to the newest message it saw.
        long? cursorAdvancedTo = null;
        // The cursor moves even when the sweep was skipped or braked, since it only records how
        // far the history was read. A walk that saw no messages leaves it where it was.
        if (history.Outcome != WalkOutcome.Failed && history.Newest is { } newest)
        {
            await _settings.SetInt64Async(CursorKey, newest, cancellationToken).ConfigureAwait(false);
            cursorAdvancedTo = newest;
        }

        return new ChannelReadReport
        {
            Outcome = history.Outcome,
            FilesSeen = history.Files.Count,
            Linked = linked,
            Added = updates.Count - linked,
            Skipped = skipped,
            Vanished = sweep.Vanished,
            OwnDeletions = sweep.OwnDeletions,
            Swept = sweep.Swept,
            BrakeTripped = sweep.BrakeTripped,
            WouldVanish = sweep.WouldVanish,
            CursorAdvancedTo = cursorAdvancedTo,
        };
    }

    /// <summary>
    /// Writes one file's rows through the same batch the walk writes its pages through. Changes
    /// nothing else: the cursor, counts and sweep are the walk's.
    /// </summary>
    public async Task<bool> RecordAsync(CloudFile file, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(file);
        var (updates, rows, _) = Build([file]);
        // False means the message did not decode to a key, so there was nothing to write.
        if (updates.Count == 0)
        {
            return false;
        }
        await _media.ApplyCloudBatchAsync(updates, rows, cancellationToken).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// The history with everything <paramref name="ours" /> names withdrawn: the files AND their
    /// message ids.
    /// </summary>
    private static ChannelHistory WithoutOurDeletions(ChannelHistory history, IReadOnlyList<Data.Model.ChannelLink> ours)
    {
        if (ours.Count is 0)
        {
            return history;
        }
        var deleted = ours.Select(l => l.MessageId).ToHashSet();
        // Returning the same instance when no id overlaps spares two list copies on the common
        // path.
        if (!history.MessageIds.Any(deleted.Contains))
        {
            return history;
        }
        // The outcome is carried over unchanged, so a filtered history is still exhaustive if the
        // walk was.
        return new ChannelHistory(
            history.Files.Where(f => !deleted.Contains(f.MessageId)).ToList(),
            history.MessageIds.Where(id => !deleted.Contains(id)).ToList(),
            history.Outcome);
    }

    /// <summary>
    /// Opens the channel's chat, closing whatever was open before: a reader holds one chat open at a
    /// time. Resolves the chat with <c>GetChat</c> first; a failure there is left for
    /// <c>OpenChat</c> to report.
    /// </summary>
    public async Task EnsureOpenAsync(long chatId, CancellationToken cancellationToken = default)
    {
        if (_openedChat == chatId)
        {
            return;
        }
        // Closing first keeps the one-open-chat rule even if the OpenChat below throws; in that
        // case _openedChat stays null.
        await CloseAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // A GetChat failure is swallowed on purpose so that OpenChat raises the error the
            // caller sees.
            await _client.SendAsync(new GetChat { ChatId = chatId }, cancellationToken).ConfigureAwait(false);
        }
        catch (TdlibException)
        {
        }
        await _client.SendAsync(new OpenChat { ChatId = chatId }, cancellationToken).ConfigureAwait(false);
        _openedChat = chatId;
    }

    /// <summary>Closes the opened chat, if any. Best-effort by design: a close the client already
    /// lost is no worse than no close.</summary>
    public async Task CloseAsync(CancellationToken cancellationToken = default)
    {
        if (_openedChat is not { } chatId)
        {
            return;
        }
        // Cleared before the request, so a failed or cancelled close still leaves the reader with
        // no chat recorded as open.
        _openedChat = null;
        try
        {
            await _client.SendAsync(new CloseChat { ChatId = chatId }, cancellationToken).ConfigureAwait(false);
        }
        catch (TdlibException)
        {
        }
    }

    /// <summary>
    /// The photo, video and document messages the server counts in the chat, or <c>null</c> when they
    /// could not be counted.
    /// </summary>
    private async Task<int?> ServerFileCountAsync(long chatId, CancellationToken cancellationToken)
    {
        try
        {
            var total = 0;
            foreach (var filter in FileFilters)
            {
                var count = await _client
                    .SendAsync(new GetChatMessageCount { ChatId = chatId, Filter = filter, ReturnLocal = false }, cancellationToken)
                    .ConfigureAwait(false);
                // Counts from the two filters are summed; a message matching both would be counted
                // twice. Any failing filter makes the whole count null rather than a partial sum.
                total += count.Count_;
            }
            return total;
        }
        catch (TdlibException)
        {
            return null;
        }
    }

    /// <summary>
    /// Reads the chat's current newest message via <c>GetChat</c>. <c>Known</c> is false when the chat
    /// could not be read; <c>Newest</c> is null when the chat reports no last message.
    /// </summary>
    private async Task<(bool Known, long? Newest)> TipAsync(long chatId, CancellationToken cancellationToken)
    {
        try
        {
            var chat = await _client.SendAsync(new GetChat { ChatId = chatId }, cancellationToken).ConfigureAwait(false);
            return (true, chat.LastMessage?.Id);
        }
        catch (TdlibException)
        {
            return (false, null);
        }
    }

    private static (List<CloudFields> Updates, List<MediaRow> Rows, int Skipped) Build(IReadOnlyList<CloudFile> files)
    {
        var updates = new List<CloudFields>(files.Count);
        var rows = new List<MediaRow>(files.Count);
        // The same remote file may surface as more than one message: only the first is kept.
        var seen = new HashSet<string>(files.Count, StringComparer.Ordinal);
        var skipped = 0;
        foreach (var file in files)
        {
            var key = MediaProtocol.FromMessage(file.IsMedia, file.FileName, file.Caption);
            // A message that does not decode owes the catalogue nothing at all.
            if (key is null)
            {
                skipped++;
                continue;
            }
            // Duplicates by decoded key are dropped without counting toward skipped; the first
            // message in walk order wins.
            if (!seen.Add(key.Id))
            {
                continue;
            }
            var mime = file.MimeType;
            var type = MediaProtocol.MediaTypeFromMimeType(mime).ToString();
            // The caption date is stored as an invariant-culture yyyy-MM-dd string, so it does not
            // depend on the machine's locale; null when the caption holds no date.
            var captionDate = MediaProtocol.DecodeDate(file.Caption)?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

            updates.Add(new CloudFields
            {
                // The decoded key, NOT the filename.
                Id = key.Id,
                MessageId = file.MessageId,
                MessageKind = file.Kind,
                RemoteFileId = file.RemoteFileId,
                Size = file.Size > 0 ? file.Size : null,
                MimeType = mime,
                Type = type,
                Width = file.Width,
                Height = file.Height,
                DurationSeconds = file.DurationSeconds,
                // The thumbnail rides the row because the listing already delivered it.
                MiniThumb = file.MiniThumb,
                CaptionDate = captionDate,
            });

            rows.Add(new MediaRow
            {
                Id = key.Id,
                FileName = key.Filename,
                CreatedAtMillis = key.CreatedAt,
                Size = file.Size > 0 ? file.Size : null,
                MimeType = mime,
                Type = type,
                MessageId = file.MessageId,
                RemoteFileId = file.RemoteFileId,
                MessageKind = file.Kind,
                Width = file.Width,
                Height = file.Height,
                DurationSeconds = file.DurationSeconds,
                MiniThumb = file.MiniThumb,
                CaptionDate = captionDate,
            });
        }
        return (updates, rows, skipped);
    }

    /// <summary>
    /// Sweeps only after a walk of the whole channel that reached its end on its own
    /// (<see cref="ChannelHistory.IsExhaustive"/>). A walk that saw no messages at all is not swept
    /// unless the server also counts none.
    /// </summary>
    private async Task<SweepResult> SweepAsync(ChannelHistory history, bool walkAll, int? serverFiles,
        long? cursor, IReadOnlyList<Data.Model.ChannelLink> ours, CancellationToken cancellationToken)
    {
        // Three gates, any one of which skips the sweep: a walk from the cursor sees only newer
        // messages, a walk that stopped early saw only part of the channel, and an empty walk of a
        // channel the server counts as non-empty (or could not count) is more likely a cold cache
        // than an emptied channel. Note that && binds tighter than ||.
        if (!walkAll
            || !history.IsExhaustive
            || history.MessageIds.Count is 0 && serverFiles is not 0)
        {
            return default;
        }

        return await ApplySweepAsync(history.MessageIds, cursor, ours, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The read of a channel the server counts as empty: no walk, only the sweep up to the cursor.
    /// </summary>
    private async Task<ChannelReadReport> SweepOnlyAsync(long? cursor, IReadOnlyList<Data.Model.ChannelLink> ours,
        CancellationToken cancellationToken)
    {
        // An empty seen list makes every linked row at or below the cursor a candidate, so the
        // brake is the only guard on this path.
        var sweep = await ApplySweepAsync([], cursor, ours, cancellationToken).ConfigureAwait(false);
        return new ChannelReadReport
        {
            Outcome = WalkOutcome.Exhausted,
            Vanished = sweep.Vanished,
            OwnDeletions = sweep.OwnDeletions,
            Swept = sweep.Swept,
            BrakeTripped = sweep.BrakeTripped,
            WouldVanish = sweep.WouldVanish,
        };
    }

    /// <summary>
    /// Marks every linked row whose message the walk did not see as gone from the cloud, unless more
    /// vanished than the brake allows. Deletions this client made itself do not count toward the brake.
    /// </summary>
    private async Task<SweepResult> ApplySweepAsync(IReadOnlyList<long> seenMessageIds, long? cursor, IReadOnlyList<Data.Model.ChannelLink> ours, CancellationToken cancellationToken)
    {
        var linked = await _media.LinkedMessagesAsync(cancellationToken).ConfigureAwait(false);
        if (linked.Count is 0)
        {
            // Nothing linked means nothing can vanish; this still counts as a completed sweep.
            return new SweepResult { Swept = true };
        }

        // Only what this walk could have seen: a source above both the walk's newest message and the
        // cursor is not judged this time rather than reported as gone.
        var seenThrough = seenMessageIds.Count > 0 ? seenMessageIds.Max() : 0;
        // The upper bound is the larger of the walk's newest message and the stored cursor, so a
        // sweep with no messages seen (the empty-channel path) still judges everything up to the
        // cursor. With neither, there is no bound and nothing is judged.
        var upper = Math.Max(seenThrough, cursor ?? 0);
        if (upper is 0)
        {
            return new SweepResult { Swept = true };
        }

        var seen = new HashSet<long>(seenMessageIds);
        // A linked row counts as vanished only when its message id is at or below the bound and
        // was not seen; rows above the bound are left for a later walk.
        var vanished = linked
            .Where(l => l.MessageId <= upper && !seen.Contains(l.MessageId))
            .Select(l => l.Id)
            .ToArray();

        // Our own deletions are told apart from everyone else's: only the unexplained ones are braked.
        var ourIds = ours.Select(l => l.Id).ToHashSet(StringComparer.Ordinal);
        // OwnDeletions in both results is the vanished rows this client's journal explains.
        var unexplained = vanished.Count(id => !ourIds.Contains(id));

        // Worked example: 300 linked rows gives max(50, 30) = 50, so up to 50 unexplained losses
        // are marked; 2,000 linked rows gives max(50, 200) = 200. The cast truncates, so 505 rows
        // yields 50 rather than 50.5.
        var limit = Math.Max(BrakeFloor, (int)(linked.Count * BrakeShare));
        // When the brake trips nothing is marked gone; the counts are reported so the caller can
        // see what the sweep would have done, and Vanished stays zero.
        if (unexplained > limit)
        {
            return new SweepResult
            {
                Swept = true,
                BrakeTripped = true,
                WouldVanish = vanished.Length,
                OwnDeletions = vanished.Length - unexplained,
            };
        }

        // Marked gone, and the journal is NOT written: this records what already happened in the
        // channel, not an intent of ours.
        return new SweepResult
        {
            Swept = true,
            Vanished = await _media.MarkCloudGoneAsync(vanished, cancellationToken).ConfigureAwait(false),
            OwnDeletions = vanished.Length - unexplained,
        };
    }

    private readonly record struct SweepResult
    {
        public bool Swept { get; init; }

        public int Vanished { get; init; }

        public int OwnDeletions { get; init; }

        public bool BrakeTripped { get; init; }

        public int WouldVanish { get; init; }
    }
}

/// <summary>What a walk of the channel produced: the parsed files, the message ids seen, and how it ended.</summary>
public sealed record ChannelHistory(IReadOnlyList<CloudFile> Files, IReadOnlyList<long> MessageIds, WalkOutcome Outcome)
{
    /// <summary>True only when the walk reached the end of the chat on its own.</summary>
    public bool IsExhaustive => Outcome == WalkOutcome.Exhausted;

    /// <summary>The first message id seen, or null when there were none.</summary>
    public long? Newest => MessageIds.Count > 0 ? MessageIds[0] : null;
}
