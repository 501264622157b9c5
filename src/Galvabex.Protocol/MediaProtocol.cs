using System.Globalization;
using System.Text.RegularExpressions;

namespace Galvabex.Protocol;

/// <summary>
/// The media caption protocol: a three-line caption of capture date, millisecond timestamp and
/// filename, and the upload key built from it.
/// </summary>
public static partial class MediaProtocol
{
    /// <summary>
    /// The line endings a caption may carry; split exactly, keeping empty lines.
    /// </summary>
    private static readonly string[] LineBreaks = ["\r\n", "\n", "\r"];

    // Timestamps below this are epoch seconds.
    private const long MillisThreshold = 1_000_000_000_000;

    [GeneratedRegex("^[0-9]{4}-[0-9]{2}-[0-9]{2}$")]
    private static partial Regex IsoDatePattern();

    /// <summary>Seconds are the only magnitude below the threshold.</summary>
    public static long NormalizeToMillis(long timestamp)
        => timestamp < MillisThreshold ? timestamp * 1_000 : timestamp;

    /// <summary>
    /// Parses a trimmed numeric timestamp and normalises it to milliseconds; null when it does not parse.
    /// </summary>
    public static long? NormalizeToMillis(string? timestamp)
    {
        // A null string throws even though the parameter is nullable; DecodeTimestamp only passes
        // split lines, which are never null.
        ArgumentNullException.ThrowIfNull(timestamp);
        if (!double.TryParse(JvmChars.Trim(timestamp), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            return null;
        // The cast truncates toward zero, so "1700000000.9" becomes 1700000000 seconds and then
        // 1700000000000 ms; NaN, infinities and out-of-range values give an unspecified long.
        return NormalizeToMillis((long)value);
    }

    /// <summary>
    /// The upload key: the filename plus the normalised millisecond timestamp.
    /// </summary>
    public static string Key(string filename, long timestamp)
    {
        ArgumentNullException.ThrowIfNull(filename);
        // A seconds value becomes milliseconds, so ("a.jpg", 1700000000) and ("a.jpg",
        // 1700000000000) both give "a.jpg_1700000000000".
        return filename + "_" + NormalizeToMillis(timestamp).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Composes the caption with the date taken in the local time zone.
    /// </summary>
    public static string EncodeCaption(long createdAtMillis, string filename)
        => EncodeCaption(createdAtMillis, filename, TimeZoneInfo.Local);

    /// <summary>
    /// The three-line caption: a <c>yyyy-MM-dd</c> date line in <paramref name="zone"/>, the
    /// <strong>millisecond</strong> timestamp, and the filename last.
    /// </summary>
    public static string EncodeCaption(long createdAtMillis, string filename, TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(filename);
        ArgumentNullException.ThrowIfNull(zone);
        // Seconds are scaled here, so 1700000000 encodes as 1700000000000 and the caption's second
        // line is always in milliseconds.
        var millis = NormalizeToMillis(createdAtMillis);
        // A value that cannot be dated must not be composed into the caption.
        if (!IsRepresentable(millis))
            throw new ArgumentOutOfRangeException(
                nameof(createdAtMillis), createdAtMillis,
                "Normalises to an epoch-millisecond value outside the representable calendar range.");
        // The date follows the given zone, while DecodeDate falls back to UTC, so a timestamp near
        // midnight can yield a different day on decoding.
        var date = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(millis), zone)
            .ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return string.Join(
            '\n',
            date,
            millis.ToString(CultureInfo.InvariantCulture),
            filename
        );
    }

    /// <summary>
    /// Line 2 of the caption as a millisecond timestamp. Malformed or absent captions return null.
    /// </summary>
    public static long? DecodeTimestamp(string? caption)
    {
        if (caption == null) return null;
        var lines = SplitLines(caption);
        return lines.Length >= 2 ? NormalizeToMillis(lines[1]) : null;
    }

    /// <summary>
    /// The filename from line 3 onwards, rejoined with line feeds, or null when the caption carries none.
    /// </summary>
    public static string? DecodeFilename(string? caption)
    {
        if (caption == null) return null;
        var lines = SplitLines(caption);
        if (lines.Length < 3) return null;
        // A filename that itself held line breaks is rejoined with LF, so CRLF or CR breaks inside
        // it come back as LF.
        var joined = string.Join('\n', lines[2..]);
        // A caption ending right after the timestamp line yields an empty third line, which is
        // treated as no filename.
        return joined.Length != 0 ? joined : null;
    }

    /// <summary>
    /// Line 1 as an ISO date, or else the UTC date of the caption's timestamp.
    /// </summary>
    public static DateOnly? DecodeDate(string? caption)
    {
        if (caption == null) return null;
        var lines = SplitLines(caption);
        // The pattern forces exactly four, two and two digits; TryParseExact then rejects
        // impossible days such as 2023-02-30.
        if (lines.Length != 0 && IsoDatePattern().IsMatch(lines[0]) && DateOnly.TryParseExact(
                lines[0],
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var parsed))
            return parsed;

        // Only reached when line 1 is absent or not a valid date; the range check keeps
        // FromUnixTimeMilliseconds from throwing on extreme timestamps.
        return DecodeTimestamp(caption) is { } millis && IsRepresentable(millis)
            ? DateOnly.FromDateTime(DateTimeOffset.FromUnixTimeMilliseconds(millis).UtcDateTime)
            : null;
    }

    // The bounds of DateTimeOffset; beyond them `DateTimeOffset.FromUnixTimeMilliseconds` would throw.
    private static readonly long MinRepresentableMillis = DateTimeOffset.MinValue.ToUnixTimeMilliseconds();
    private static readonly long MaxRepresentableMillis = DateTimeOffset.MaxValue.ToUnixTimeMilliseconds();

    private static bool IsRepresentable(long millis)
        => millis >= MinRepresentableMillis && millis <= MaxRepresentableMillis;

    /// <summary>
    /// The media kind implied by a MIME type.
    /// </summary>
    public static MediaType MediaTypeFromMimeType(string? mimeType)
        => mimeType == null ? MediaType.Unknown
            : mimeType.StartsWith("image/", StringComparison.Ordinal) ? MediaType.Photo
            : mimeType.StartsWith("video/", StringComparison.Ordinal) ? MediaType.Video
            : MediaType.Unknown;

    /// <summary>
    /// The caption's lines, split on CRLF, LF or CR with empty lines kept.
    /// </summary>
    private static string[] SplitLines(string caption) => caption.Split(LineBreaks, StringSplitOptions.None);

    /// <summary>
    /// Blank uses IsWhitespace, so a name made only of low controls like U+0000 still counts as
    /// present.
    /// </summary>
    private static string? Presence(string? value) => value != null && !JvmChars.IsBlank(value) ? value : null;

    /// <summary>
    /// Builds the upload key for a message. Media prefer the caption's filename, other files their own
    /// name; null when there is no filename or the caption carries no timestamp.
    /// </summary>
    public static RemoteKey? FromMessage(bool isMedia, string? fileName, string? caption)
    {
        // An absent or malformed caption only makes DecodeFilename return null, so media still
        // fall back to their own file name.
        var name = isMedia
            ? DecodeFilename(caption) ?? Presence(fileName)
            : Presence(fileName) ?? DecodeFilename(caption);
        if (name == null) return null;
        // A name without a timestamp yields no key; the stored timestamp is the decoded
        // millisecond value, matching the one inside Id.
        return DecodeTimestamp(caption) is { } timestamp ? new(Key(name, timestamp), name, timestamp) : null;
    }
}

/// <summary>
/// The identity of an upload: its key, the filename it resolved to and its millisecond timestamp.
/// </summary>
public sealed record RemoteKey(string Id, string Filename, long CreatedAt);

/// <summary>
/// The photo/video/unknown buckets.
/// </summary>
public enum MediaType
{
    Unknown = 0,
    Photo = 1,
    Video = 2,
}
