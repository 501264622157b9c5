using System.Globalization;
using System.IO;
using Galvabex.Protocol;
using Galvabex.Data;

namespace Galvabex.Mirror;


/// <summary>
/// Maps gallery fields to a path under the mirror root: a "yyyy-MM" month folder, then a sanitised
/// file name.
/// </summary>
public static class MirrorLayout
{
    /// <summary>
    /// Folder for files with no usable date; it sorts ahead of every real "yyyy-MM" folder.
    /// </summary>
    public const string UndatedMonth = "0000-00";

    private const string StampPrefix = "IMG_";

    /// <summary>
    /// Bounds of what DateTimeOffset.FromUnixTimeMilliseconds accepts; anything outside them
    /// throws.
    /// </summary>
    private static readonly long MinRepresentableMillis = DateTimeOffset.MinValue.ToUnixTimeMilliseconds();
    private static readonly long MaxRepresentableMillis = DateTimeOffset.MaxValue.ToUnixTimeMilliseconds();

    /// <summary>
    /// Mirror paths are matched by ordinal comparison that ignores case, so "IMG_1.jpg" and
    /// "img_1.JPG" count as the same file.
    /// </summary>
    public static StringComparer PathComparer => StringComparer.OrdinalIgnoreCase;

    public static string MonthFolder(DateOnly day)
        => day.ToString("yyyy-MM", CultureInfo.InvariantCulture);

    /// <summary>Destination sub-folder for a caption.</summary>
    public static string MonthFolderFor(string? caption)
        => MediaProtocol.DecodeDate(caption) is { } day ? MonthFolder(day) : UndatedMonth;

    /// <summary>
    /// Destination sub-folder for a captions-file record: the caption's date
    /// when there is one, else <paramref name="createdAtMillis"/>.
    /// <see cref="UndatedMonth"/> when neither gives a usable date.
    /// </summary>
    public static string MonthFolderOf(string captionDate, long createdAtMillis)
    {
        // Only an exact "yyyy-MM-dd" caption date is accepted, so "2024-3-5" falls through to the
        // clock.
        if (DateOnly.TryParseExact(
                captionDate,
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var day))
            return MonthFolder(day);

        // A value DateTimeOffset refuses would take the whole scan down with it.
        if (createdAtMillis < MinRepresentableMillis || createdAtMillis > MaxRepresentableMillis)
            return UndatedMonth;

        // The month is taken in UTC, so 1709251199000 (2024-02-29 23:59:59 UTC) files under
        // "2024-02" whatever the local zone.
        return MonthFolder(
            DateOnly.FromDateTime(
                DateTimeOffset.FromUnixTimeMilliseconds(createdAtMillis).UtcDateTime));
    }

    /// <summary>
    /// Path of a file relative to the mirror root, when only the captions-file
    /// fields are to hand: month folder, filename (Stamp when there is none),
    /// sanitised.
    /// </summary>
    public static string RelativePathOf(
        string captionDate,
        string? fileName,
        long createdAtMillis,
        string extension)
        => Path.Combine(
            MonthFolderOf(captionDate, createdAtMillis),
            SafeFileName.Sanitize(
                Presence(fileName)
                ?? Stamp(createdAtMillis, extension)));

    /// <summary>
    /// The caption's file name wins, then the document name, then a time stamp; blank values count
    /// as absent.
    /// </summary>
    public static string FileName(
        string? caption,
        string? documentName,
        long createdAtMillis,
        string extension)
        => SafeFileName.Sanitize(
            Presence(MediaProtocol.DecodeFilename(caption))
            ?? Presence(documentName)
            ?? Stamp(createdAtMillis, extension));

    /// <summary>
    /// Composes the full relative path from raw gallery fields: decodes the
    /// date from caption, applies <see cref="MonthFolderFor"/>, then
    /// <see cref="FileName"/>.
    /// </summary>
    public static string RelativePath(
        string? caption,
        string? documentName,
        long createdAtMillis,
        string extension)
        => Path.Combine(
            MonthFolderFor(caption),
            FileName(caption, documentName, createdAtMillis, extension));

    /// <summary>
    /// <paramref name="absolutePath"/> carried in the extended-length form
    /// the Windows file-system APIs take: <c>\\?\C:\…</c>,
    /// <c>\\?\UNC\host\…</c>. Whether the target is actually long enough
    /// for the prefix to matter is the caller's call.
    ///
    /// <para>Both slash orientations read as the same path. A path that
    /// already carries a <c>\\?\</c> or <c>\\.\</c> prefix is returned as
    /// it is. Otherwise a <c>.</c>/<c>..</c> segment is refused, because
    /// APIs that take the prefix do not canonicalise the path.</para>
    /// </summary>
    public static string ExtendedPath(string absolutePath)
    {
        ArgumentException.ThrowIfNullOrEmpty(absolutePath);

        // On Windows this turns forward slashes into back slashes; where the separator is '/', the
        // path is left unchanged.
        var normalized = absolutePath.Replace('/', Path.DirectorySeparatorChar);

        if (!Path.IsPathFullyQualified(normalized))
            throw new ArgumentException(
                "An extended-length path has to start from a root; this one does not.",
                nameof(absolutePath));

        // Prefixed paths go back unchecked, including any "." or ".." segments they hold.
        if (normalized.StartsWith(@"\\?\", StringComparison.Ordinal)
            || normalized.StartsWith(@"\\.\", StringComparison.Ordinal))
            return normalized;

        // Only whole segments are refused, so a name such as "..photo" still passes.
        foreach (var part in normalized.Split(Path.DirectorySeparatorChar))
        {
            if (part is "." or "..")
                throw new ArgumentException(
                    "An extended-length path is not normalised by Windows, "
                    + "so it may not contain a relative segment.",
                    nameof(absolutePath));
        }

        // The prefix is Windows' own; elsewhere the path is already the form the file system takes.
        if (!OperatingSystem.IsWindows())
            return normalized;

        // A share path loses its leading two slashes: \\host\share\a becomes \\?\UNC\host\share\a.
        return normalized.StartsWith(@"\\", StringComparison.Ordinal)
            ? @"\\?\UNC\" + normalized[2..]
            : @"\\?\" + normalized;
    }

    /// <summary>
    /// No name was conveyed, so the file is named from its clock: in UTC,
    /// to the second, followed by the extension.
    /// </summary>
    private static string Stamp(long createdAtMillis, string extension)
    {
        // Clamping keeps an out-of-range clock from throwing, so such a value is stamped with the
        // nearest representable moment.
        var moment = DateTimeOffset
            .FromUnixTimeMilliseconds(
                Math.Clamp(createdAtMillis, MinRepresentableMillis, MaxRepresentableMillis))
            .UtcDateTime;

        // For example, 1709251199000 with "jpg" gives "IMG_20240229_235959.jpg"; two shots in the
        // same second get the same name.
        return StampPrefix
            + moment.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture)
            + DottedExtension(extension);
    }

    private static string DottedExtension(string extension)
    {
        // With a blank extension the stamp has no extension at all.
        if (string.IsNullOrWhiteSpace(extension)) return string.Empty;

        var trimmed = extension.Trim();
        return trimmed.StartsWith('.') ? trimmed : "." + trimmed;
    }

    private static string? Presence(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value;
}
