namespace Galvabex.App.Gallery;

/// <summary>
/// What the detail page gets from the shelf when a transfer completes.
/// </summary>
public sealed record DownloadPicture(string? Path, byte[]? Bytes, int? Width, int? Height);
