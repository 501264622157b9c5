namespace Galvabex.Mirror;

/// <summary>
/// The seam between sync-root detection and the platform it is detected on.
/// </summary>
public interface ICloudEnvironment
{
    /// <summary>
    /// Asks the operating system whether <paramref name="fullPath"/> is a cloud sync root or lies beneath one.
    /// </summary>
    /// <param name="fullPath">
    /// An absolute path. No comparison is performed against a root known elsewhere.
    /// </param>
    /// <returns>
    /// <see cref="CloudFilesOutcome.Indeterminate"/> means the question was not answered;
    /// <see cref="CloudFilesOutcome.NotASyncRoot"/> means the operating system ruled it out.
    /// </returns>
    CloudFilesAnswer AskCloudFilesApi(string fullPath);

    /// <summary>
    /// Where each OneDrive account has synced.
    /// </summary>
    IReadOnlyList<string> OneDriveAccountFolders();

    /// <summary>
    /// Null when the variable is unset; callers treat empty the same as null.
    /// </summary>
    string? EnvironmentVariable(string name);

    /// <summary>Null when the file is absent or cannot be read.</summary>
    string? ReadTextFile(string path);

    /// <summary>
    /// Null when nothing exists at the path or it cannot be read.
    /// </summary>
    FileAttributes? AttributesOf(string path);

    /// <summary>
    /// The path the reparse point at <paramref name="path"/> names, or null when it names none the
    /// operating system will return.
    /// </summary>
    string? LinkTargetOf(string path);
}

public sealed record CloudFilesAnswer
{
    /// <summary>
    /// The detector treats Unavailable like Indeterminate: neither sets
    /// CloudSyncRoot.CloudFilesApiAnswered.
    /// </summary>
    public static CloudFilesAnswer Unavailable { get; } =
        new() { Outcome = CloudFilesOutcome.Unavailable };

    public static CloudFilesAnswer NotASyncRoot { get; } =
        new() { Outcome = CloudFilesOutcome.NotASyncRoot };

    /// <summary>
    /// Required, so every answer states an outcome; only SyncRoot carries a ProviderName.
    /// </summary>
    public required CloudFilesOutcome Outcome { get; init; }

    /// <summary>Corroboration only; a sync root of unlisted name is still a sync root.</summary>
    public string? ProviderName { get; init; }

    /// <summary>
    /// The error code, recorded so a future caller can tell which of the API's non-committal
    /// results was received without re-calling it.
    /// </summary>
    public int HResult { get; init; }
}
