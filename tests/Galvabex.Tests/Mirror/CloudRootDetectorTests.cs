/*
 * Drives CloudRootDetector over a Platform built from dictionaries: environment variables, file
 * contents, attributes and link targets, plus a fixed Cloud Files API answer. Detect is checked
 * for a folder under the OneDrive variable's folder, a reparse-point link into the Dropbox folder
 * read from info.json, a sibling whose name only starts like a root, and an API-reported provider.
 * Each result records which check answered and whether the API answered at all.
 */
using Galvabex.Mirror;

namespace Galvabex.Tests.Mirror;

public sealed class CloudRootDetectorTests
{
    /// <summary>A platform made of a few dictionaries.</summary>
    private sealed class Platform : ICloudEnvironment
    {
        public Dictionary<string, string> Variables { get; } = [];
        public Dictionary<string, string> Files { get; } = [];
        public Dictionary<string, FileAttributes> Attributes { get; } = [];
        public Dictionary<string, string> Links { get; } = [];
        /// <summary>
        /// Starts as Unavailable; NotASyncRoot set later still counts as an answer, so
        /// CloudFilesApiAnswered is true.
        /// </summary>
        public CloudFilesAnswer Answer { get; set; } = CloudFilesAnswer.Unavailable;

        public CloudFilesAnswer AskCloudFilesApi(string fullPath) => Answer;
        public IReadOnlyList<string> OneDriveAccountFolders() => [];
        public string? EnvironmentVariable(string name) => Variables.GetValueOrDefault(name);
        public string? ReadTextFile(string path) => Files.GetValueOrDefault(path);
        public FileAttributes? AttributesOf(string path) => Attributes.TryGetValue(path, out var found) ? found : null;
        public string? LinkTargetOf(string path) => Links.GetValueOrDefault(path);
    }

    /// <summary>
    /// Keys and expected paths go through GetFullPath, so they take the host's full-path form, for
    /// example with a drive on Windows.
    /// </summary>
    private static string Full(string path) => Path.GetFullPath(path);

    [Fact]
    public void AFolderUnderAKnownRootOrALinkIntoOneIsInsideASyncRoot()
    {
        var platform = new Platform();
        platform.Variables["OneDrive"] = Full("/home/u/OneDrive");
        platform.Variables["LOCALAPPDATA"] = Full("/home/u/local");
        // Dropbox's folder, /box/Dropbox, is found only through this info.json under LOCALAPPDATA.
        platform.Files[Path.Combine(Full("/home/u/local"), "Dropbox", "info.json")] = """{"personal":{"path":"/box/Dropbox"}}""";
        platform.Attributes[Full("/home/u")] = FileAttributes.Directory;
        // Link is a directory with the ReparsePoint flag, whose target lies inside the Dropbox
        // folder.
        platform.Attributes[Full("/home/u/Link")] = FileAttributes.Directory | FileAttributes.ReparsePoint;
        platform.Links[Full("/home/u/Link")] = Full("/box/Dropbox/photos");
        platform.Answer = CloudFilesAnswer.NotASyncRoot;
        var detector = new CloudRootDetector(platform);

        // The OneDrive variable's folder wins even though the API said it is not a sync root.
        var oneDrive = detector.Detect("/home/u/OneDrive/Pictures/mirror");
        Assert.Equal((true, "OneDrive", CloudRootCheck.OneDriveEnvironment, Full("/home/u/OneDrive"), true),
            (oneDrive.IsInsideSyncRoot, oneDrive.Provider, oneDrive.AnsweredBy, oneDrive.SyncRootPath, oneDrive.CloudFilesApiAnswered));

        var linked = detector.Detect("/home/u/Link/mirror");
        // The reported SyncRootPath is the link itself, not its target under /box/Dropbox.
        Assert.Equal((true, "Dropbox", CloudRootCheck.ReparsePoint, Full("/home/u/Link")),
            (linked.IsInsideSyncRoot, linked.Provider, linked.AnsweredBy, linked.SyncRootPath));

        // A sibling that only shares the root's spelling is not inside it.
        Assert.Equal(CloudSyncRoot.Clear(cloudFilesApiAnswered: true), detector.Detect("/home/u/OneDriveOld/mirror"));

        // When no folder rule matches, the API's answer names the provider.
        platform.Answer = new CloudFilesAnswer { Outcome = CloudFilesOutcome.SyncRoot, ProviderName = "Contoso" };
        var api = detector.Detect("/home/u/elsewhere");
        Assert.Equal((true, "Contoso", CloudRootCheck.CloudFilesApi), (api.IsInsideSyncRoot, api.Provider, api.AnsweredBy));
    }
}
