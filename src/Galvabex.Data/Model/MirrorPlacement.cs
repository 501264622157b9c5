namespace Galvabex.Data.Model;

/// <summary>
/// One row of <c>file_placement</c>: a channel file the user wants, or has.
/// </summary>
/// <remarks>
/// <para>
/// This is the local twin of the published <c>galvabex/mirror@1</c> record,
/// minus what the record deliberately does not carry. <see cref="Size"/> and
/// <see cref="NtfsFileId"/> are the staleness inputs. <see cref="NtfsFileId"/>
/// exists because a channel file is deletable and the name does not identify
/// its content: a file under one name can reappear under that name with no
/// single byte the same. The id is the raw <c>FILE_ID_INFO.FileId</c>; where
/// no id could be read it is null.
/// </para>
/// <para><see cref="FirstWantedMillis"/> is the staleness stamp — the
/// substitute for Unix mode, which a portable channel file does not expose.
/// <see cref="LastPresentMillis"/> is advisory and written opportunistically;
/// nothing decides staleness from it.</para>
/// <para>
/// A placement never leaves this machine.
/// </para>
/// </remarks>
/// <param name="Id">The UUID written into the file's own Lens VLR.</param>
/// <param name="State">
/// Wanted to fetch, already mirrored, or declined.
/// </param>
/// <param name="RelativePath">
/// The chosen message's description, or the first payload name when that is
/// blank, reduced to a safe relative path.
/// </param>
/// <param name="Size">
/// The message's byte length on the channel. Null for a <c>Declined</c>
/// decision about a message whose size was never read.
/// </param>
/// <param name="NtfsFileId">
/// The raw <c>FILE_ID_INFO.FileId</c> of the observed channel file, or null
/// where no id could be read. Part of the staleness comparison, not advisory
/// data.
/// </param>
/// <param name="FirstWantedMillis">Unix milliseconds; the staleness stamp.</param>
/// <param name="LastPresentMillis">
/// Unix milliseconds, or null. Advisory.
/// </param>
public sealed record MirrorPlacement(
    string Id,
    MirrorState State,
    string RelativePath,
    long? Size,
    string? NtfsFileId,
    long FirstWantedMillis,
    long? LastPresentMillis);

/// <summary>
/// The stored form of <see cref="MirrorState"/>.
/// </summary>
/// <remarks>
/// Stored as the record's own vocabulary, uppercase, so a row reads the same
/// as the record on the channel. The spelling is pinned by the schema's
/// <c>file_placement.state</c> CHECK; moving either has to move the other.
/// </remarks>
public static class MirrorStates
{
    /// <summary>
    /// These three spellings must match the file_placement.state CHECK exactly, including case; a
    /// row with any other spelling is refused by the schema.
    /// </summary>
    public const string WantedValue = "WANTED";

    public const string MirroredValue = "MIRRORED";

    public const string DeclinedValue = "DECLINED";

    /// <summary>
    /// Throws on a value outside the three named members, such as a cast integer, so nothing
    /// unknown is ever written.
    /// </summary>
    public static string ToDbValue(this MirrorState state)
    {
        return state switch
        {
            MirrorState.Wanted => WantedValue,
            MirrorState.Mirrored => MirroredValue,
            MirrorState.Declined => DeclinedValue,
            _ => throw new ArgumentOutOfRangeException(
                nameof(state), state, "Unknown mirror state."),
        };
    }

    /// <summary>
    /// Matching is exact and case-sensitive: "wanted" or "Wanted " is not a known value and throws.
    /// </summary>
    public static MirrorState FromDbValue(string value)
    {
        return value switch
        {
            WantedValue => MirrorState.Wanted,
            MirroredValue => MirrorState.Mirrored,
            DeclinedValue => MirrorState.Declined,

            // A fourth stored value is a database from a later schema version,
            // which the migration runner already refuses to open. Reaching
            // here with one means the two diverged, which is worth a
            // description rather than a null.
            _ => throw new InvalidOperationException(
                $"mirror.state holds '{value}', which this build does not know. " +
                "The database was written by a later version of Galvabex."),
        };
    }
}
