/*
 * Holds one media item as an immutable record. Required members must be set in every object
 * initializer, while the nullable metadata may stay null when it is unknown.
 */
namespace Galvabex.Data.Model;

public sealed record MediaRow
{
    public required string Id { get; init; }
    public required string FileName { get; init; }
    public required long CreatedAtMillis { get; init; }
    public string? CaptionDate { get; init; }
    public long? Size { get; init; }
    public string? MimeType { get; init; }
    public required string Type { get; init; }
    public required long MessageId { get; init; }
    public long? RemoteFileId { get; init; }
    public required MessageKind MessageKind { get; init; }
    public int? Width { get; init; }
    public int? Height { get; init; }
    public int? DurationSeconds { get; init; }
    public byte[]? MiniThumb { get; init; }
    public string? PreviewPath { get; init; }
    /// <summary>
    /// Not required, so it is false unless the initializer sets it.
    /// </summary>
    public bool CloudGone { get; init; }
    /// <summary>
    /// Not required, so it stays 0 unless the initializer sets it.
    /// </summary>
    public long RowId { get; init; }
}
