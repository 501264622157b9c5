/*
 * Declares immutable records holding message identifiers and file metadata; all three get value
 * equality, and CloudFields is built with an object initializer rather than a positional
 * constructor.
 */
namespace Galvabex.Data.Model;

public sealed record ChannelLink(string Id, long MessageId);

public sealed record MirrorCandidate(
    string Id,
    long MessageId,
    string FileName,
    long CreatedAtMillis,
    string CaptionDate,
    long? Size,
    string? MimeType);

public sealed record CloudFields
{
    /// <summary>
    /// Id, MessageId and MessageKind are required, so an initializer that omits any of them does
    /// not compile; the remaining members default to null.
    /// </summary>
    public required string Id { get; init; }
    public required long MessageId { get; init; }
    public required MessageKind MessageKind { get; init; }
    public long? RemoteFileId { get; init; }
    public long? Size { get; init; }
    public string? MimeType { get; init; }
    public string? Type { get; init; }
    public int? Width { get; init; }
    public int? Height { get; init; }
    public int? DurationSeconds { get; init; }
    public byte[]? MiniThumb { get; init; }
    public string? CaptionDate { get; init; }
}
