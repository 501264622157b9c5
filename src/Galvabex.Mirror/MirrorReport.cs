using Galvabex.Data;
using Galvabex.Protocol;

namespace Galvabex.Mirror;


/// <summary>
/// The ids a scan would decline. Only this assembly can build one.
/// </summary>
public sealed record MirrorDeclinePlan
{
    internal MirrorDeclinePlan(IReadOnlyList<string> ids)
    {
        Ids = ids;
    }

    public IReadOnlyList<string> Ids { get; }
}

/// <summary>
/// Totals and lists from one mirror scan. Every list starts empty rather than null, so readers need
/// no null checks.
/// </summary>
public sealed record MirrorScanReport
{
    public required ScanOutcome Outcome { get; init; }
    public int FilesFound { get; init; }
    public int Present { get; init; }
    public int Resized { get; init; }
    public int Missing { get; init; }
    public int Awaited { get; init; }
    public int Tombstoned { get; init; }
    public int Placed { get; init; }
    public int Foreign { get; init; }
    public int Offline { get; init; }
    public IReadOnlyList<ConfirmedIdentity> Moves { get; init; } = [];
    public IReadOnlyList<ProposedIdentity> Proposals { get; init; } = [];
    public IReadOnlyList<string> Failures { get; init; } = [];
    /// <summary>
    /// An empty plan by default, so Declines is never null.
    /// </summary>
    public MirrorDeclinePlan Declines { get; init; } = new([]);
    public bool BrakeTripped { get; init; }
    public int WouldDecline { get; init; }
    public IReadOnlyList<string> HeldBack { get; init; } = [];
}

/// <summary>How far a scan could see the folder.</summary>
public enum ScanOutcome
{
    /// <summary>Every entry was read.</summary>
    Sound,

    /// <summary>Something below the root could not be read; nothing is declined.</summary>
    NotSound,

    /// <summary>The root itself could not be read; the pass stops there.</summary>
    Incomplete,
}

/// <summary>A placement found again under another path by its file ID, and confirmed by its size.</summary>
public sealed record ConfirmedIdentity(string Id, string RelativePath, long Length, string NtfsFileId);

/// <summary>
/// A placement that an unclaimed file of the same length matches by its leading and trailing bytes.
/// </summary>
public sealed record ProposedIdentity(string Id, string RelativePath, long Length);
