using System.IO;
using System.Reflection;
using Galvabex.App.Diagnostics;
using Galvabex.App.Localisation;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace Galvabex.App.Sync;

/// <summary>Where the program stands against the update feed.</summary>
public enum UpdateState
{
    /// <summary>Looking is switched off.</summary>
    Off,

    /// <summary>Run from a build, not an installation, so there is nothing to update.</summary>
    NotInstalled,

    /// <summary>The feed holds nothing newer.</summary>
    UpToDate,

    /// <summary>The feed holds a newer release.</summary>
    Available,

    /// <summary>The feed could not be asked.</summary>
    Unreachable,
}

/// <summary>What the looking found.</summary>
public readonly record struct UpdateStatus(UpdateState State, UpdateOffer? Offer = null, string? Reason = null)
{
    public string Version => UpdateCheck.CurrentVersion;
    /// <summary>
    /// Worked out each time it is read, so the sentence follows the current language of the
    /// strings.
    /// </summary>
    public string Text => UpdateCheck.Say(this);
}

/// <summary>Something to install, carried with the manager that found it.</summary>
public sealed class UpdateOffer
{
    readonly UpdateManager _manager;
    readonly UpdateInfo _found;
    internal UpdateOffer(UpdateManager manager, UpdateInfo found) { _manager = manager; _found = found; }
    /// <summary>
    /// The release version as three or more parts, taken from the feed rather than from the running
    /// assembly.
    /// </summary>
    public string Version => _found.TargetFullRelease.Version.ToString();
    /// <summary>Reports progress up to 100.</summary>
    public Task DownloadAsync(Action<int> progress, CancellationToken cancellationToken = default) =>
        _manager.DownloadUpdatesAsync(_found, progress, cancellationToken);
    /// <summary>Hands the update to a process that waits for this one to exit, applies it and restarts with the given arguments.
    /// Shutting down is the caller's business.</summary>
    public void InstallAfterExit(IReadOnlyList<string> restartArgs) =>
        _manager.WaitExitThenApplyUpdates(_found.TargetFullRelease, silent: false, restart: true, restartArgs: [.. restartArgs]);
}

public static class UpdateCheck
{
    /// <summary>
    /// The setting key names where a stored feed address is kept.
    /// </summary>
    public const string DefaultFeed = "https://downloads.example/download/windows", FeedKey = "update_feed", UpdateFlag = "--update";

    /// <summary>The assembly's version to three parts.</summary>
    public static string CurrentVersion => Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? Strings.Of(Text.VersionUnknown);

    /// <summary>
    /// Six hours between looks at the feed.
    /// </summary>
    public static readonly TimeSpan Interval = TimeSpan.FromHours(6);

    public static bool UpdatesAtOnce(IReadOnlyList<string> args)
    {
        ArgumentNullException.ThrowIfNull(args);
        // Matches the flag anywhere in the arguments, ignoring case, so "--UPDATE" counts too.
        return args.Any(argument => string.Equals(argument, UpdateFlag, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The command line that puts us back where we were: the session when there is one, and the tray.</summary>
    public static string[] RestartArgs(IReadOnlyList<string> args, bool inTray)
    {
        ArgumentNullException.ThrowIfNull(args); var restart = new List<string>();
        var session = WindowShot.Session(args);
        // The session is passed back as a flag and its value as two separate arguments, in that
        // order.
        if (session is not null) { restart.Add("--session"); restart.Add(session); }
        if (inTray) restart.Add("--tray");
        return [.. restart];
    }

    /// <summary>Asks the feed and says what the answer is. Every failure is <see cref="UpdateState.Unreachable"/> with the reason, and nothing in it is raised.</summary>
    public static Task<UpdateStatus> LookAsync(string? feed, CancellationToken cancellationToken = default) =>
        LookAsync(feed, locator: null, cancellationToken);

    internal static async Task<UpdateStatus> LookAsync(string? feed, IVelopackLocator? locator, CancellationToken cancellationToken = default)
    {
        try
        {
            // A blank or whitespace feed setting falls back to the default feed; passing a null
            // locator lets Velopack find the installed app itself.
            var manager = new UpdateManager(Source(string.IsNullOrWhiteSpace(feed) ? DefaultFeed : feed), null, locator);
            // Checked before asking the feed, so a copy run from a build directory reports that
            // rather than a network result.
            if (!manager.IsInstalled) return new(UpdateState.NotInstalled);
            var found = await manager.CheckForUpdatesAsync().ConfigureAwait(false);
            // A null answer from the check means the feed holds nothing newer than what is
            // installed.
            return found is null ? new(UpdateState.UpToDate) : new(UpdateState.Available, new UpdateOffer(manager, found));
        }
        catch (Exception failure) { return new(UpdateState.Unreachable, Reason: failure.Message); }
    }

    /// <summary>An absolute address that is not a file is a web feed; anything else is read as a directory of releases, a file address by its local path.</summary>
    private static IUpdateSource Source(string feed) =>
        Uri.TryCreate(feed, UriKind.Absolute, out var address) && !address.IsFile
            ? new SimpleWebSource(feed)
            : new SimpleFileSource(new DirectoryInfo(address?.IsFile == true ? address.LocalPath : feed));

    /// <summary>The sentence for the state.</summary>
    internal static string Say(UpdateStatus status) => status.State switch
    {
        UpdateState.NotInstalled => Strings.Of(Text.RunningFromBuildDirectory),
        UpdateState.UpToDate => Strings.Of(Text.UpdateUpToDate),
        UpdateState.Available => Strings.Format(Text.UpdateAvailable, status.Offer?.Version ?? string.Empty),
        UpdateState.Off => Strings.Of(Text.UpdatesOff),
        _ => Strings.Format(Text.UpdateFeedUnreachable, status.Reason ?? string.Empty)
    };
}
