using System.IO;
using System.Text;
using System.Text.Json;

namespace Galvabex.Mirror;

/// <summary>
/// Tells sync-root detection where the operating system files a folder as cloud-synced content.
/// It fails open to "not a root": a test that cannot answer must leave behaviour unchanged rather
/// than halt syncing.
/// </summary>
public sealed class CloudRootDetector
{
    private readonly ICloudEnvironment _environment;

    public CloudRootDetector()
        : this(new WindowsCloudEnvironment()) { }

    /// <param name="environment">
    /// Where the platform is read from. Every decision here is made against the paths it returns,
    /// so a test substitutes one without touching the file system.
    /// </param>
    public CloudRootDetector(ICloudEnvironment environment)
    {
        _environment = environment ?? throw new ArgumentNullException(nameof(environment));
    }

    /// <summary>
    /// Detects whether <paramref name="path"/> is inside a cloud sync root.
    /// </summary>
    /// <param name="path">The folder being tested. It may exist; it need not.</param>
    /// <returns>
    /// Definite only when one of the five means decides it. Otherwise not inside a sync root, with
    /// <see cref="CloudSyncRoot.CloudFilesApiAnswered"/> recording whether the operating system
    /// already ruled that out.
    /// </returns>
    public CloudSyncRoot Detect(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        // A path that cannot be normalised is reported as outside without asking the operating
        // system anything, since fail-open is preferred to throwing here.
        var resolved = FullPath(path);
        if (resolved == null)
        {
            return CloudSyncRoot.Clear();
        }

        // Computed once, nearest first, and shared by the API query and the link check so both
        // walk the same chain.
        var ancestors = AncestorsOf(resolved);
        var answer = AskTheApi(ancestors);

        if (answer.Outcome == CloudFilesOutcome.SyncRoot)
        {
            return new CloudSyncRoot
            {
                IsInsideSyncRoot = true,
                Provider = string.IsNullOrWhiteSpace(answer.ProviderName) ? null : answer.ProviderName,
                AnsweredBy = CloudRootCheck.CloudFilesApi,
                CloudFilesApiAnswered = true,
            };
        }

        // Only a definite "not a sync root" sets this; Indeterminate and Unavailable leave it
        // false.
        var ruledOut = answer.Outcome == CloudFilesOutcome.NotASyncRoot;

        // Known roots are consulted even after the operating system ruled the path out, and a
        // match there still counts as inside.
        var roots = KnownRoots();
        var knownRoot = Match(resolved, roots);
        if (knownRoot is { } root)
        {
            return new CloudSyncRoot
            {
                IsInsideSyncRoot = true,
                Provider = root.Provider,
                AnsweredBy = root.Check,
                SyncRootPath = root.Path,
                CloudFilesApiAnswered = ruledOut,
            };
        }

        // A link on the very path, or on an enclosing folder, that resolves into a synced folder.
        return Redirected(ancestors, roots, ruledOut) ?? CloudSyncRoot.Clear(ruledOut);
    }

    // A component comparison, not a string one: "C:\Data\Projects" is not inside
    // "C:\Data\Project" even though one spells the other.
    internal static bool IsWithin(string candidate, string root)
    {
        var candidateParts = Components(candidate);
        var rootParts = Components(root);

        // A root with no components, such as "\\", contains nothing, and a shorter candidate
        // cannot lie inside a longer root.
        if (rootParts.Length == 0 || candidateParts.Length < rootParts.Length)
        {
            return false;
        }

        for (int i = 0; i < rootParts.Length; i++)
        {
            // Ordinal and case-insensitive, so "c:\data\x" is inside "C:\Data"; mixed separators
            // compare equal because both split on either.
            if (!string.Equals(candidateParts[i], rootParts[i], StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return true;
    }

    // The path itself, then each enclosing directory, nearest first.
    internal static IReadOnlyList<string> AncestorsOf(string fullPath)
    {
        var ancestors = new List<string>(capacity: 8);
        // GetDirectoryName returns null at the volume root, ending the walk: "C:\A\B" yields
        // "C:\A\B", "C:\A", "C:\".
        for (string? cursor = fullPath; !string.IsNullOrEmpty(cursor); cursor = Path.GetDirectoryName(cursor))
        {
            ancestors.Add(cursor);
        }

        return ancestors;
    }

    internal static IReadOnlyList<string> DropboxPaths(string json)
    {
        var paths = new List<string>(2);
        try
        {
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return paths;
            }

            foreach (var account in document.RootElement.EnumerateObject())
            {
                // An account whose value is not an object or lacks a non-empty string "path" is
                // skipped; the others still count.
                if (account.Value.ValueKind == JsonValueKind.Object
                    && account.Value.TryGetProperty("path", out var path)
                    && path.ValueKind == JsonValueKind.String
                    && path.GetString() is { Length: > 0 } value)
                {
                    paths.Add(value);
                }
            }
        }
        catch (JsonException)
        {
            // A file Dropbox is mid way through writing. This test was only ever corroboration.
        }

        return paths;
    }

    // Normalised without touching the disk.
    private static string? FullPath(string path, string? basePath = null)
    {
        try
        {
            // Stripping the device prefix makes "\\?\C:\X" and "C:\X" split into the same
            // components for IsWithin.
            var verbatim = StripDevicePrefix(path);
            // With a base, a relative link target resolves against the link's parent: link
            // "C:\A\L" with target "..\B" gives "C:\B".
            return basePath == null
                ? Path.GetFullPath(verbatim)
                : Path.GetFullPath(verbatim, basePath);
        }
        catch (Exception exception)
            when (exception is ArgumentException or NotSupportedException or PathTooLongException or IOException)
        {
            return null;
        }
    }

    private static string StripDevicePrefix(string path)
    {
        if (path.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase))
        {
            // Eight characters of "\\?\UNC\" removed and "\\" restored: "\\?\UNC\srv\share"
            // becomes "\\srv\share".
            return @"\\" + path[8..];
        }

        return path.StartsWith(@"\\?\", StringComparison.OrdinalIgnoreCase) ? path[4..] : path;
    }

    private static string[] Components(string fullPath)
    {
        // RemoveEmptyEntries drops the empties from a UNC lead, doubled or trailing separators, so
        // "C:\Data\" equals "C:\Data".
        return fullPath.Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries);
    }

    private static KnownRoot? Match(string fullPath, List<KnownRoot> roots)
    {
        foreach (var root in roots)
        {
            // The first match wins, so list order in KnownRoots decides which Provider and check
            // are reported when roots overlap.
            if (IsWithin(fullPath, root.Path))
            {
                return root;
            }
        }

        return null;
    }

    // The nearest ancestor that exists: a path not yet created cannot be asked about.
    private CloudFilesAnswer AskTheApi(IReadOnlyList<string> ancestors)
    {
        foreach (var candidate in ancestors)
        {
            // The first existing entry is asked and no further ancestor is tried, whatever that
            // entry answers: the answer covers a path beneath a sync root as well as the root.
            if (_environment.AttributesOf(candidate) is not null)
            {
                return _environment.AskCloudFilesApi(candidate);
            }
        }

        return new CloudFilesAnswer { Outcome = CloudFilesOutcome.Indeterminate };
    }

    private List<KnownRoot> KnownRoots()
    {
        var roots = new List<KnownRoot>(capacity: 8);

        // One folder per OneDrive account, then the folders the environment names.
        foreach (var folder in _environment.OneDriveAccountFolders())
        {
            // Registry folders are added before environment and Dropbox ones, so they win a match
            // on the same folder.
            Add(roots, folder, "OneDrive", CloudRootCheck.OneDriveRegistry);
        }

        Add(roots, _environment.EnvironmentVariable("OneDrive"), "OneDrive", CloudRootCheck.OneDriveEnvironment);
        Add(roots, _environment.EnvironmentVariable("OneDriveCommercial"), "OneDrive for Business", CloudRootCheck.OneDriveEnvironment);
        Add(roots, _environment.EnvironmentVariable("OneDriveConsumer"), "OneDrive", CloudRootCheck.OneDriveEnvironment);

        foreach (var folder in DropboxFolders())
        {
            Add(roots, folder, "Dropbox", CloudRootCheck.DropboxInfoJson);
        }

        return roots;
    }

    // Dropbox lists its synced folders in info.json under the local and roaming application data.
    private IEnumerable<string> DropboxFolders()
    {
        // Both locations are read; a folder listed in both is added twice, which Match tolerates.
        string[] variables = ["LOCALAPPDATA", "APPDATA"];
        foreach (var variable in variables)
        {
            var folder = _environment.EnvironmentVariable(variable);
            if (string.IsNullOrEmpty(folder))
            {
                continue;
            }

            var json = _environment.ReadTextFile(Path.Combine(folder, "Dropbox", "info.json"));
            if (json is null)
            {
                continue;
            }

            foreach (var root in DropboxPaths(json))
            {
                yield return root;
            }
        }
    }

    // A reparse point on the path or an enclosing folder that leads into a known root, or whose
    // target cannot be read.
    private CloudSyncRoot? Redirected(
        IReadOnlyList<string> ancestors,
        List<KnownRoot> roots,
        bool answered)
    {
        string? connectedElsewhere = null;

        foreach (var candidate in ancestors)
        {
            if (_environment.AttributesOf(candidate) is not { } attributes)
            {
                continue;
            }

            // Only reparse points are followed; ordinary folders in the chain are passed over.
            if ((attributes & FileAttributes.ReparsePoint) == 0)
            {
                continue;
            }

            var target = _environment.LinkTargetOf(candidate);
            if (string.IsNullOrEmpty(target))
            {
                // Something is linked and the operating system will not say what; the nearest
                // such link is reported unless a later one resolves into a known root.
                connectedElsewhere ??= candidate;
                continue;
            }

            // A target that cannot be normalised is skipped rather than counted as unreadable.
            var resolved = FullPath(target, Path.GetDirectoryName(candidate));
            if (resolved is null)
            {
                continue;
            }

            // The nearest link resolving into a known root wins, and the link itself, not the
            // root, is reported as SyncRootPath.
            if (Match(resolved, roots) is { } root)
            {
                return new CloudSyncRoot
                {
                    IsInsideSyncRoot = true,
                    Provider = root.Provider,
                    AnsweredBy = CloudRootCheck.ReparsePoint,
                    SyncRootPath = candidate,
                    CloudFilesApiAnswered = answered,
                };
            }
        }

        if (connectedElsewhere is not null)
        {
            // An unreadable link counts as inside a sync root with no known provider.
            return new CloudSyncRoot
            {
                IsInsideSyncRoot = true,
                Provider = null,
                AnsweredBy = CloudRootCheck.ReparsePoint,
                SyncRootPath = connectedElsewhere,
                CloudFilesApiAnswered = answered,
            };
        }

        return null;
    }

    private static void Add(List<KnownRoot> roots, string? candidate, string provider, CloudRootCheck check)
    {
        // Blank or unnormalisable entries are dropped silently, so a stray environment value never
        // adds a root.
        if (string.IsNullOrWhiteSpace(candidate))
        {
            return;
        }

        var full = FullPath(candidate);
        if (full is not null)
        {
            roots.Add(new KnownRoot(provider, full, check));
        }
    }

    private readonly record struct KnownRoot(string Provider, string Path, CloudRootCheck Check);
}
