using System.IO;
using Galvabex.Data;
using Galvabex.Data.Model;
using Galvabex.Data.Repositories;

namespace Galvabex.Mirror;

/// <summary>
/// Brings the mirror folder and the catalogue together, one bounded pass at a time: the folder is
/// scanned, what moved is followed and what was removed by hand is declined, new catalogue rows are
/// wanted, and up to <see cref="PassSize"/> wanted files are fetched from the channel and published
/// where <see cref="MirrorLayout"/> places them. A file is never removed from the folder here.
/// </summary>
public sealed class MirrorEngine
{
    /// <summary>The most files one pass fetches; what is left waits for the next pass.</summary>
    public const int PassSize = 100;

    private const int CopyBuffer = 81920;

    private readonly string _root;
    private readonly MirrorDatabase _index;
    private readonly MediaRepository _media;
    private readonly IChannelReader _channel;

    public MirrorEngine(string root, MirrorDatabase index, MediaRepository media, IChannelReader channel)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(root);
        ArgumentNullException.ThrowIfNull(index);
        ArgumentNullException.ThrowIfNull(media);
        ArgumentNullException.ThrowIfNull(channel);
        _root = Path.GetFullPath(root);
        _index = index;
        _media = media;
        _channel = channel;
    }

    /// <summary>One pass. A root that cannot be read ends it before anything is changed.</summary>
    public async Task<MirrorPassReport> RunAsync(ITransferLog? progress = null, CancellationToken cancellationToken = default)
    {
        var incoming = new IncomingArea(_root);
        incoming.PrepareForRun();

        var entries = _index.Entries;
        var snapshot = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var placements = await entries.AllPlacementsAsync(cancellationToken).ConfigureAwait(false);
        var scan = await new MirrorScan(_root).RunAsync(placements, snapshot, RecordedHeadTailAsync, cancellationToken)
            .ConfigureAwait(false);
        if (scan.Outcome == ScanOutcome.Incomplete)
            return new MirrorPassReport { ScanOutcome = scan.Outcome };

        // A file found by its ID, or by its bytes where no ID could be read, is followed to where
        // it now lies.
        var byId = placements.ToDictionary(placement => placement.Id, StringComparer.Ordinal);
        List<MirrorEntry> followed =
        [
            .. scan.Moves.Select(move => Followed(byId[move.Id], move.RelativePath, move.Length, move.NtfsFileId, snapshot)),
            .. scan.Proposals.Select(proposal => Followed(byId[proposal.Id], proposal.RelativePath, proposal.Length,
                FileIdentity.ReadNtfsId(Path.Combine(_root, proposal.RelativePath)), snapshot)),
        ];
        await entries.UpsertAsync(followed, cancellationToken).ConfigureAwait(false);
        var declined = await entries.MarkDeclinedAsync(scan.Declines.Ids, snapshot, cancellationToken).ConfigureAwait(false);

        // Catalogue rows the index has never seen are wanted; the path is chosen when the file
        // comes.
        var candidates = await _media.MirrorCandidatesAsync(cancellationToken).ConfigureAwait(false);
        await entries.UpsertAsync(
        [
            .. candidates.Where(candidate => !byId.ContainsKey(candidate.Id)).Select(candidate => new MirrorEntry
            {
                Id = candidate.Id,
                State = MirrorState.Wanted,
                Size = candidate.Size,
                FirstWantedMillis = snapshot,
            }),
        ], cancellationToken).ConfigureAwait(false);

        // A wanted entry whose row was dropped, or is gone from the channel, can never come: it is
        // given up, so that it is neither fetched nor counted as still to go.
        var live = candidates.Select(candidate => candidate.Id).ToHashSet(StringComparer.Ordinal);
        await entries.MarkDeclinedAsync(
            [.. placements.Where(placement => placement.State == MirrorState.Wanted && !live.Contains(placement.Id)).Select(placement => placement.Id)],
            snapshot, cancellationToken).ConfigureAwait(false);
        var wanted = candidates
            .Where(candidate => !byId.TryGetValue(candidate.Id, out var placement) || placement.State == MirrorState.Wanted)
            .ToList();

        progress?.Beginning(wanted.Count);
        var batch = wanted.Take(PassSize).ToList();
        var space = incoming.CheckFreeSpace(batch.Sum(candidate => candidate.Size ?? 0L));
        var report = new MirrorPassReport
        {
            ScanOutcome = scan.Outcome,
            Found = scan.FilesFound,
            MovesFollowed = followed.Count,
            Declined = declined,
            DeclineBrakeTripped = scan.BrakeTripped,
            WouldDecline = scan.WouldDecline,
            HeldBack = scan.HeldBack,
            Remaining = wanted.Count,
            FreeSpace = space.Verdict,
        };
        if (space.Verdict == FreeSpaceVerdict.Insufficient)
            return report;

        // Paths the index already gives a file, so that no two placements share one.
        var taken = (await entries.AllPlacementsAsync(cancellationToken).ConfigureAwait(false))
            .Where(placement => placement.RelativePath is not null)
            .Select(placement => placement.RelativePath)
            .ToHashSet(MirrorLayout.PathComparer);
        int published = 0, adopted = 0, skipped = 0, failed = 0;
        foreach (var candidate in batch)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var relative = MirrorLayout.RelativePathOf(candidate.CaptionDate, candidate.FileName, candidate.CreatedAtMillis,
                ExtensionOf(candidate.MimeType));
            var full = Path.Combine(_root, relative);

            // A file of the right length already at its place is this one, left by a pass that
            // stopped before it was recorded, or put there by hand.
            if (!taken.Contains(relative) && new FileInfo(full) is { Exists: true } there && there.Length == candidate.Size)
            {
                await entries.MarkMirroredAsync(
                    [new MirrorPublication(candidate.Id, relative, there.Length, FileIdentity.ReadNtfsId(full),
                        await FileIdentity.HeadTailAsync(full, cancellationToken).ConfigureAwait(false))],
                    DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), cancellationToken).ConfigureAwait(false);
                taken.Add(relative);
                adopted++;
                progress?.Note(new TransferStep(candidate.Id, Path.GetFileName(relative), candidate.Size, TransferState.Done));
                continue;
            }

            // Another file holds the place: this one takes the first free name beside it.
            var folder = Path.GetDirectoryName(relative) ?? string.Empty;
            relative = Path.Combine(folder, SafeFileName.Disambiguate(Path.GetFileName(relative),
                name => taken.Contains(Path.Combine(folder, name)) || Path.Exists(Path.Combine(_root, folder, name))));
            full = Path.Combine(_root, relative);

            var step = new TransferStep(candidate.Id, Path.GetFileName(relative), candidate.Size, TransferState.Downloading);
            progress?.Note(step);
            try
            {
                var download = await _channel.FetchAsync(candidate.MessageId,
                    progress is null ? null : new Beat(progress, candidate.Id), cancellationToken).ConfigureAwait(false);
                if (download is null)
                {
                    skipped++;
                    progress?.Note(step with { State = TransferState.Skipped, Reason = "The channel no longer holds this file." });
                    continue;
                }

                try
                {
                    var staging = incoming.StagingPathFor(candidate.Id);
                    await CopyAsync(download.Path, staging, cancellationToken).ConfigureAwait(false);
                    var length = new FileInfo(staging).Length;
                    var headTail = await FileIdentity.HeadTailAsync(staging, cancellationToken).ConfigureAwait(false);
                    Directory.CreateDirectory(MirrorLayout.ExtendedPath(Path.GetDirectoryName(full)!));
                    File.Move(staging, MirrorLayout.ExtendedPath(full));
                    taken.Add(relative);
                    await entries.MarkMirroredAsync(
                        [new MirrorPublication(candidate.Id, relative, length, FileIdentity.ReadNtfsId(full), headTail)],
                        DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    // The channel's own copy is not needed once the file is in the folder, or has
                    // failed to get there.
                    await _channel.ReleaseAsync(download.FileId, CancellationToken.None).ConfigureAwait(false);
                }

                published++;
                progress?.Note(step with { State = TransferState.Done });
            }
            catch (OperationCanceledException)
            {
                progress?.Note(step with { State = TransferState.Stopped });
                throw;
            }
            catch (Exception exception) when (exception is not ObjectDisposedException)
            {
                // The file stays wanted, for the next pass.
                failed++;
                progress?.Note(step with { State = TransferState.Failed, Reason = exception.Message });
            }
        }

        return report with
        {
            Found = scan.FilesFound + published,
            Published = published,
            Adopted = adopted,
            Skipped = skipped,
            Failed = failed,
            Remaining = wanted.Count - batch.Count,
        };
    }

    private async Task<byte[]> RecordedHeadTailAsync(string id, CancellationToken cancellationToken)
        => (await _index.Entries.FindByIdAsync(id, cancellationToken).ConfigureAwait(false))?.HeadTail ?? [];

    private static MirrorEntry Followed(MirrorPlacement placement, string relativePath, long length, string? ntfsFileId, long now)
        => new()
        {
            Id = placement.Id,
            State = placement.State,
            RelativePath = relativePath,
            Size = length,
            NtfsFileId = ntfsFileId,
            FirstWantedMillis = placement.FirstWantedMillis,
            LastPresentMillis = now,
        };

    /// <summary>The extension a stamped name takes when a row has no file name: the MIME subtype.</summary>
    private static string ExtensionOf(string? mimeType)
        => mimeType?[(mimeType.IndexOf('/') + 1)..] ?? string.Empty;

    private static async Task CopyAsync(string from, string to, CancellationToken cancellationToken)
    {
        await using var source = new FileStream(from, FileMode.Open, FileAccess.Read, FileShare.Read, CopyBuffer, useAsync: true);
        await using var target = new FileStream(to, FileMode.Create, FileAccess.Write, FileShare.None, CopyBuffer, useAsync: true);
        await source.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Hands the channel's byte counts to the log as they come, on the channel's thread.</summary>
    private sealed class Beat(ITransferLog log, string id) : IProgress<long>
    {
        public void Report(long value) => log.Progress(id, value);
    }
}
