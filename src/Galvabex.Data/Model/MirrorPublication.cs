namespace Galvabex.Data.Model;

/// <summary>
/// What a <c>galvabex/mirror@1</c> append needs from the choice it summarises.
/// </summary>
/// <remarks>
/// This is everything the published record carries and nothing more.
/// <para>
/// Unix mode is not here and is not recorded anywhere: the freshness clock is
/// the record's own timestamp, which is why appending a correction strictly
/// after an earlier record is an ordinary operation rather than an edit.
/// </para>
/// </remarks>
/// <param name="Id">The file's Lens VLR identifier; the record's subject.</param>
/// <param name="RelativePath">The chosen message's description, reduced to a safe relative path.</param>
/// <param name="Size">
/// The message's byte length on the channel.
/// </param>
/// <param name="NtfsFileId">
/// The raw <c>FILE_ID_INFO.FileId</c> of the observed channel file, or null
/// where no id could be read. Published unmodified.
/// </param>
/// <param name="HeadTail">
/// The head-tail fingerprint of the file: bytes from the start of the file
/// and bytes ending at <c>Size</c>. Null when the bytes were never here; a
/// consumer reading only the record says "unknown" rather than "absent".
/// </param>
public sealed record MirrorPublication(
    string Id,
    string RelativePath,
    long Size,
    string? NtfsFileId = null,
    byte[]? HeadTail = null);
