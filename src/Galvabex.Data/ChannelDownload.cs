namespace Galvabex.Data;

// A downloaded channel file: its id, local path and size in bytes.
public sealed record ChannelDownload(int FileId, string Path, long Size);
