using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galvabex.Data.Model;

namespace Galvabex.Mirror;

/// <summary>
/// Walks the mirror folder and pairs what is found with what was known. Nothing is changed on disk
/// and nothing is written to the database from here.
/// </summary>
public sealed partial class MirrorScan
{
    /// <summary>The program's own folder at the top of the root, which the walk skips.</summary>
    public const string PrivateFolder = ".galvabex";

    /// <summary>Declines are never held back while they number this many or fewer.</summary>
    public const int BrakeFloor = 50;

    /// <summary>The share of the placed files above which declines are held back.</summary>
    public const double BrakeShare = 0.1;

    /// <summary>How long a placement must have been wanted before it can be declined.</summary>
    public const long SettlingMillis = 300000L;

    private const FileAttributes RecallOnOpen = (FileAttributes)0x40000; // FILE_ATTRIBUTE_RECALL_ON_OPEN

    private const FileAttributes RecallOnDataAccess = (FileAttributes)0x400000; // FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS

    /// <summary>
    /// Any one of these attributes marks a file as not local.
    /// </summary>
    private const FileAttributes NotLocal = RecallOnOpen | RecallOnDataAccess | FileAttributes.Offline;

    private readonly string _root;
    private readonly string _extendedRoot;

    public MirrorScan(string root)
    {
        // A blank root would make every relative path resolve against the current directory.
        ArgumentException.ThrowIfNullOrWhiteSpace(root);
        _root = root;
        // The extended form is used only for walking; paths handed to FileIdentity are built from
        // the plain root.
        _extendedRoot = MirrorLayout.ExtendedPath(root);
    }

    /// <summary>
    /// One pass over the folder. Nothing is changed on disk and nothing is written to the
    /// database: the report says what still holds up against the folder as it stands, what has
    /// moved and to what, and what must wait another pass. A broken root aborts
    /// the pass (<see cref="ScanOutcome.Incomplete"/>): its contents are what decide nearly every
    /// count in the report, so a read that lost them would decline every mirrored file on the
    /// strength of a folder nothing could be seen in.
    /// </summary>
    /// <param name="library">The placements, in any order.</param>
    /// <param name="snapshotMillis">
    /// The tick against which the placements' last-present and first-wanted times are judged.
    /// </param>
    public async Task<MirrorScanReport> RunAsync(IReadOnlyList<MirrorPlacement> library, long snapshotMillis,
        Func<string, CancellationToken, Task<byte[]>>? recordedHeadTail = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(library);
        // The walk runs before any placement is looked at, so an unreadable root is caught before
        // anything can be counted as missing.
        var walk = Walk(cancellationToken);
        if (!walk.RootRead)
        {
            // Not "the folder is empty": Walk has stopped at the root with whatever it had seen.
            return new MirrorScanReport
            {
                Outcome = ScanOutcome.Incomplete,
                Failures = walk.Failures,
                Awaited = library.Count(row => row.State != MirrorState.Declined && row.RelativePath is null),
                Tombstoned = library.Count(row => row.State == MirrorState.Declined),
            };
        }

        var unresolved = new List<MirrorPlacement>();
        int present = 0, resized = 0, awaited = 0, tombstoned = 0;
        foreach (var placement in library)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (placement.State == MirrorState.Declined)
            {
                tombstoned++;
                continue;
            }
            var relative = placement.RelativePath;
            if (relative is null)
            {
                awaited++;
                continue;
            }
            if (walk.Files.TryGetValue(relative, out var found))
            {
                found.Claimed = true;
                present++;
                // A size change still counts as present; it is only tallied.
                if (placement.Size is { } recorded && recorded != found.Length) resized++;
                continue;
            }
            unresolved.Add(placement);
        }

        var failures = walk.Failures;

        // The file ID first, then a proposal for whatever is left.
        var moves = FollowMoves(unresolved, walk.Files, failures, cancellationToken);
        // A placement followed by its file ID is not missing, so it never reaches proposals or
        // declines.
        var missing = unresolved.Where(row => !moves.ContainsKey(row.Id)).ToList();
        var proposals = await ProposeAsync(missing, walk.Files, failures, recordedHeadTail, cancellationToken).ConfigureAwait(false);

        // A claim on a pass that lost something proves nothing. Another walk might still find the
        // file, and one whose folder was incomplete found nothing rather than a missing file.
        bool sound = failures.Count == 0;
        // The brake's base is every placement with a path, found or not, so that files lost in
        // this pass do not shrink the share they are judged against.
        int declinableCount = present + unresolved.Count;
        // On an unsound pass nothing is declinable, so the brake cannot trip and no plan is
        // offered.
        var declinable = sound ? Declinable(missing, proposals, snapshotMillis) : [];

        // The threshold is never lower than the floor.
        int limit = Math.Max(BrakeFloor, (int)(declinableCount * BrakeShare));
        // Only the count above the limit trips the brake; a count equal to the limit still yields
        // a decline plan.
        bool tripped = declinable.Count > limit;

        return new MirrorScanReport
        {
            Outcome = sound ? ScanOutcome.Sound : ScanOutcome.NotSound,
            FilesFound = walk.Files.Count,
            Present = present,
            Resized = resized,
            Missing = missing.Count,
            Awaited = awaited,
            Tombstoned = tombstoned,
            Placed = declinableCount,
            Foreign = walk.Files.Values.Count(file => !file.Claimed),
            Offline = walk.Offline,
            Moves = [.. moves.Values],
            Proposals = proposals,
            Failures = failures,
            Declines = sound && !tripped ? new MirrorDeclinePlan(declinable) : new([]),
            BrakeTripped = tripped,
            WouldDecline = tripped ? declinable.Count : 0,
            HeldBack = tripped ? declinable : [],
        };
    }

    /// <summary>
    /// Moves an unresolved placement to an unclaimed file that carries the file ID the placement
    /// recorded, where that identity is confirmed.
    /// </summary>
    private Dictionary<string, ConfirmedIdentity> FollowMoves(
        List<MirrorPlacement> unresolved, Dictionary<string, FoundFile> files,
        List<string> failures, CancellationToken cancellationToken)
    {
        var moves = new Dictionary<string, ConfirmedIdentity>(StringComparer.Ordinal);
        if (unresolved.Count == 0) return moves;

        var byId = new Dictionary<string, MirrorPlacement>(StringComparer.Ordinal);
        foreach (var placement in unresolved)
        {
            // Two placements recording the same identifier keep the first; the second can never be
            // followed by ID.
            if (placement.NtfsFileId is { } identifier) byId.TryAdd(identifier, placement);
        }
        if (byId.Count == 0) return moves;

        foreach (var found in files.Values)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Files already claimed by path are skipped, so a file is never paired with two
            // placements.
            if (found.Claimed) continue;
            // A file that is not local is not read for its identifier. Reported,
            // so that a pass that found nothing here is not declared sound.
            if (found.NotHere)
            {
                failures.Add(found.RelativePath);
                continue;
            }

            // The identifier is read through the plain root joined with the relative path, not the
            // extended form used for the walk.
            var identifier = FileIdentity.ReadNtfsId(Path.Combine(_root, found.RelativePath));
            if (identifier is null)
            {
                failures.Add(found.RelativePath);
                continue;
            }

            if (!byId.TryGetValue(identifier, out var placement)) continue;
            // An identifier match alone is not enough; a placement whose identity is not confirmed
            // stays missing.
            if (FileIdentity.ByFileId(placement, found.RelativePath, found.Length, identifier) is not { } confirmed)
                continue;

            moves.Add(placement.Id, confirmed);
            // Claiming and removing the identifier keeps any later file with the same identifier
            // from taking this placement as well.
            found.Claimed = true;
            byId.Remove(identifier);
        }

        return moves;
    }

    /// <summary>
    /// Which of the missing placements a sound pass would decline: those without a proposal that
    /// were last seen present before the snapshot and have been wanted for longer than the
    /// settling window.
    /// </summary>
    private static List<string> Declinable(List<MirrorPlacement> missing,
        IReadOnlyList<ProposedIdentity> proposals, long snapshotMillis)
    {
        var moved = proposals.Select(proposal => proposal.Id).ToHashSet(StringComparer.Ordinal);
        var declinable = new List<string>();
        foreach (var placement in missing)
        {
            if (moved.Contains(placement.Id)) continue;
            // A placement never seen present, or seen at or after the snapshot, is not declined.
            if (placement.LastPresentMillis is not { } seen || seen >= snapshotMillis) continue;
            // A placement first wanted within the settling window is left for a later pass.
            if (placement.FirstWantedMillis > snapshotMillis - SettlingMillis) continue;
            declinable.Add(placement.Id);
        }
        return declinable;
    }

    private WalkResult Walk(CancellationToken cancellationToken)
    {
        // Its key comparison is whatever FileIdentity.PathIndex sets, which decides when two names
        // count as the same entry.
        var files = FileIdentity.PathIndex<FoundFile>(1024);
        var failures = new List<string>();
        int offline = 0;
        bool rootRead = true;
        // This is a stack, so the walk goes depth first; the order of the
        // report's failures follows from that.
        var pending = new Stack<(string Path, string Relative)>();
        // The extended form of the root, so that long paths can be walked.
        pending.Push((_extendedRoot, string.Empty));

        while (pending.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var (path, relative) = pending.Pop();
            List<FileSystemInfo> entries;
            // The listing is copied into a list inside the try, so a failure part way through the
            // enumeration is caught here instead of escaping from the loop below.
            try { entries = [.. new DirectoryInfo(path).EnumerateFileSystemInfos()]; }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
                                              or ArgumentException or NotSupportedException
                                              or System.Security.SecurityException)
            {
                // The root is the only entry with an empty relative path.
                if (relative.Length == 0)
                {
                    // Only a failure at the root sets this; a failed subfolder is recorded and the
                    // walk goes on, which leaves the pass not sound rather than incomplete.
                    rootRead = false;
                    failures.Add(_root);
                    continue;
                }
                failures.Add(relative);
                continue;
            }

            foreach (var entry in entries)
            {
                // The relative path is built from entry names and not from the extended full name,
                // so keys match the placements' recorded paths.
                var child = relative.Length == 0 ? entry.Name : Path.Combine(relative, entry.Name);

                if ((entry.Attributes & FileAttributes.Directory) != 0)
                {
                    // The program's own folder is skipped at the top level only; deeper down a
                    // folder of that name is like any other.
                    if (relative.Length == 0 && string.Equals(entry.Name, PrivateFolder, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if ((entry.Attributes & FileAttributes.ReparsePoint) != 0)
                    {
                        // Reported rather than followed, so that a pass finding nothing here cannot
                        // declare the sync sound.
                        failures.Add(child);
                        continue;
                    }
                    // The full name is pushed so that subfolders keep the extended form of the
                    // root.
                    pending.Push((entry.FullName, child));
                    continue;
                }

                // A directory entry never reaches here, so anything else that is not a FileInfo
                // gets length zero.
                var length = entry is FileInfo info ? info.Length : 0L;
                // A file marked for recall or offline counts as not local; reading it could bring
                // it down from the cloud.
                bool notHere = (entry.Attributes & NotLocal) != 0;
                if (notHere) offline++;
                // A name seen twice keeps its first entry and is reported.
                if (!files.TryAdd(child, new FoundFile(child, length, notHere)))
                {
                    failures.Add(child);
                }
            }
        }

        return new WalkResult(files, failures, offline, rootRead);
    }

    private sealed class FoundFile
    {
        public FoundFile(string relativePath, long length, bool notHere)
        {
            RelativePath = relativePath;
            Length = length;
            NotHere = notHere;
        }

        public string RelativePath { get; }
        public long Length { get; }
        public bool NotHere { get; }
        public bool Claimed { get; set; }

        /// <summary>The file's leading and trailing bytes, once they have been read.</summary>
        public byte[]? HeadTail { get; set; }
    }

    private readonly record struct WalkResult(Dictionary<string, FoundFile> Files, List<string> Failures,
        int Offline, bool RootRead);

}

/// <summary>What <see cref="RecycleBin"/> found on the disk, kept apart from what the database now holds.</summary>
public sealed record RecycleReport
{
    public required RecycleOutcome Outcome { get; init; }

    /// <summary>The file the call was for, exactly as it was asked.</summary>
    public required string FilePath { get; init; }

    /// <summary>The HRESULT of a failed move, 0 when the file went or was never there.</summary>
    public int HResult { get; init; }

    /// <summary>Why a move failed: <see cref="IOException.Message"/>.</summary>
    public string? Detail { get; init; }

    /// <summary>Whether the file is off this folder, whether the move removed it or it was already gone.</summary>
    public bool IsGone => Outcome is RecycleOutcome.Recycled or RecycleOutcome.AlreadyAbsent;
}
