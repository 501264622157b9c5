namespace Galvabex.Data.Model;

/// <summary>
/// The kinds a mirrored message can be. Stored in media.message_kind as
/// PHOTO / VIDEO / DOCUMENT, mapped by explicit switches rather than Enum.Parse.
/// </summary>
public enum MessageKind
{
    Photo,
    Video,
    Document,
}

public static class MessageKinds
{
    /// <summary>
    /// Any value outside the three named members, such as a cast integer, throws rather than
    /// writing unknown text.
    /// </summary>
    public static string ToDbValue(this MessageKind kind) => kind switch
    {
        MessageKind.Photo => "PHOTO",
        MessageKind.Video => "VIDEO",
        MessageKind.Document => "DOCUMENT",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown message kind."),
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so "photo" throws; the message points at a newer
    /// writer rather than a corrupt row.
    /// </summary>
    public static MessageKind FromDbValue(string value) => value switch
    {
        "PHOTO" => MessageKind.Photo,
        "VIDEO" => MessageKind.Video,
        "DOCUMENT" => MessageKind.Document,
        _ => throw new InvalidOperationException(
            $"media.message_kind holds '{value}', which this build does not know. "
            + "The database was written by a later version of Galvabex."),
    };
}

/// <summary>
/// Stored and compared by member name; renaming a member changes what code sees.
/// </summary>
public enum MirrorState
{
    Wanted,
    Mirrored,
    Declined,
}
