namespace Galvabex.App.Sync;

/// <summary>
/// What sits under the Home hero — the mirror's present state in one line, and
/// whether the action it offers is in flight.
/// </summary>
public readonly record struct MirrorStatus(string Text, bool Working);

/// <summary>
/// What a download pass begins having been asked for, and whether this is the
/// first one the session has made.
/// </summary>
public readonly record struct MirrorPassStart(int Wanted, bool First);

/// <summary>
/// One live read of a file mid-transfer, keyed by <see cref="Id"/>.
/// </summary>
public readonly record struct TransferProgress(string Id, long Downloaded);

/// <summary>
/// The answer to dropping watched folders from the list — what was asked of the
/// mirror, what it removed and what is left.
/// </summary>
public readonly record struct FolderRemoval(int Asked, int Removed, int Left);
