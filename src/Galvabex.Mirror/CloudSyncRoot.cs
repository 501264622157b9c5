namespace Galvabex.Mirror;

/// <summary>What <see cref="CloudRootDetector.Detect"/> found for a folder.</summary>
public sealed record CloudSyncRoot
{
    public bool IsInsideSyncRoot { get; init; }

    /// <summary>The service's name, or null when it could not be told.</summary>
    public string? Provider { get; init; }

    /// <summary>Which of the five means decided it; <see cref="CloudRootCheck.None"/> when none did.</summary>
    public CloudRootCheck AnsweredBy { get; init; }

    /// <summary>The known root or the link the folder was found under, where there is one.</summary>
    public string? SyncRootPath { get; init; }

    /// <summary>Whether the Cloud Files API gave a definite answer.</summary>
    public bool CloudFilesApiAnswered { get; init; }

    /// <summary>Not inside a sync root.</summary>
    public static CloudSyncRoot Clear(bool cloudFilesApiAnswered = false)
        => new() { CloudFilesApiAnswered = cloudFilesApiAnswered };
}

/// <summary>The five means by which a folder is found inside a sync root.</summary>
public enum CloudRootCheck
{
    None,
    CloudFilesApi,
    OneDriveRegistry,
    OneDriveEnvironment,
    DropboxInfoJson,
    ReparsePoint,
}

/// <summary>What the Cloud Files API said about a path.</summary>
public enum CloudFilesOutcome
{
    Indeterminate,
    SyncRoot,
    NotASyncRoot,
    Unavailable,
}
