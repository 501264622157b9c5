/*
 * Records one item's mirror state with optional path, size and timestamps. Only Id, State and
 * FirstWantedMillis must be set, and the rest may stay null.
 */
namespace Galvabex.Data.Model;

public sealed record MirrorEntry
{
    public required string Id { get; init; }
    public required MirrorState State { get; init; }
    public string? RelativePath { get; init; }
    public long? Size { get; init; }
    public string? NtfsFileId { get; init; }
    public byte[]? HeadTail { get; init; }
    public required long FirstWantedMillis { get; init; }
    public long? LastPresentMillis { get; init; }
    public long? DeclinedAtMillis { get; init; }
}
