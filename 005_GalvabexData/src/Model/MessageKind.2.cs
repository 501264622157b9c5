namespace Galvabex.Data.Model;

/// <summary>
/// Stored and compared by member name; renaming a member changes what code sees.
/// </summary>
public enum MessageKind
{
    Photo,
    Video,
    Document,
}

public enum MirrorState
{
    Wanted,
    Mirrored,
    Declined,
}
