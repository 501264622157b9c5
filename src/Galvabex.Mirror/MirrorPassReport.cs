/*
 * Carries one pass's results as an immutable record, and only the scan outcome must be supplied.
 * Any counter a pass leaves unset stays at zero.
 */
namespace Galvabex.Mirror;

/// <summary>The counts of one pass.</summary>
public sealed record MirrorPassReport
{
    public required ScanOutcome ScanOutcome { get; init; }

    public int Found { get; init; }
    public int MovesFollowed { get; init; }
    public int Declined { get; init; }
    public bool DeclineBrakeTripped { get; init; }
    public int WouldDecline { get; init; }
    public IReadOnlyList<string> HeldBack { get; init; } = [];

    public int Published { get; init; }
    public int Adopted { get; init; }
    public int Skipped { get; init; }
    public int Failed { get; init; }
    public int Remaining { get; init; }

    /// <summary>
    /// If left unset, this reads Unknown, the enum's zero value, rather than Enough.
    /// </summary>
    public FreeSpaceVerdict FreeSpace { get; init; }
}
