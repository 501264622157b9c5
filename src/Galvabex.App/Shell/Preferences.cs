namespace Galvabex.App.Shell;

/// <summary>
/// What the reader is set to do, beyond which mode it opens in, which the mode switch owns.
/// </summary>
/// <remarks>
/// Held as one record so the settings screen and the main window read the same truth, and so a change is a replaced value rather than five flags that can drift apart.
/// </remarks>
public sealed record Preferences(
    bool StartMinimised,
    bool CloseToTray,
    bool VideoAutoplay,
    bool VideoLoop,
    bool CheckForUpdates)
{
    /// <summary>
    /// The row keys the settings screen stores under, one per switch, named for what they answer.
    /// </summary>
    public const string StartMinimisedKey = "start_minimised";
    public const string CloseToTrayKey = "close_to_tray";
    public const string VideoAutoplayKey = "video_autoplay";
    public const string VideoLoopKey = "video_loop";
    public const string CheckForUpdatesKey = "check_updates";

    /// <summary>
    /// Every preference key.
    /// </summary>
    public static IReadOnlyList<string> Keys { get; } =
        [StartMinimisedKey, CloseToTrayKey, VideoAutoplayKey, VideoLoopKey, CheckForUpdatesKey];

    /// <summary>
    /// The reader as it behaves when a switch was never set.
    /// </summary>
    /// <remarks>
    /// Starting minimised and closing to the tray on; autoplay on, so a clip starts without asking; no loop, so one that can end does; and the window checks for a newer build.
    /// </remarks>
    public static Preferences Default { get; } = new(
        StartMinimised: true,
        CloseToTray: true,
        VideoAutoplay: true,
        VideoLoop: false,
        CheckForUpdates: true);

    /// <summary>
    /// Decodes each switch on its own, falling back to the default whichever one a read would not give, so one row that is missing does not take the rest with it.
    /// </summary>
    public static Preferences Parse(Func<string, long?> stored)
    {
        ArgumentNullException.ThrowIfNull(stored);
        // Any non-zero stored value reads as on, not only one, and a missing row (null) takes the
        // default rather than off.
        bool Read(long? value, bool fallback) => value is null ? fallback : value != 0;

        // Each key is looked up on its own, so a caller's lookup runs five times, once per switch.
        return new Preferences(
            StartMinimised: Read(stored(StartMinimisedKey), Default.StartMinimised),
            CloseToTray: Read(stored(CloseToTrayKey), Default.CloseToTray),
            VideoAutoplay: Read(stored(VideoAutoplayKey), Default.VideoAutoplay),
            VideoLoop: Read(stored(VideoLoopKey), Default.VideoLoop),
            CheckForUpdates: Read(stored(CheckForUpdatesKey), Default.CheckForUpdates));
    }

    /// <summary>
    /// How a switch is written down, one or zero.
    /// </summary>
    public static long Store(bool on) => on ? 1 : 0;

    /// <summary>
    /// Which row a switch lives under.
    /// </summary>
    public static string KeyOf(Preference preference) => preference switch
    {
        Preference.StartMinimised => StartMinimisedKey,
        Preference.CloseToTray => CloseToTrayKey,
        Preference.VideoAutoplay => VideoAutoplayKey,
        Preference.VideoLoop => VideoLoopKey,
        Preference.CheckForUpdates => CheckForUpdatesKey,
        _ => null!,
    };

    /// <summary>
    /// Sets one switch on its own, leaving the rest as they are.
    /// </summary>
    public Preferences With(Preference preference, bool on) => preference switch
    {
        Preference.StartMinimised => this with { StartMinimised = on },
        Preference.CloseToTray => this with { CloseToTray = on },
        Preference.VideoAutoplay => this with { VideoAutoplay = on },
        Preference.VideoLoop => this with { VideoLoop = on },
        Preference.CheckForUpdates => this with { CheckForUpdates = on },
        _ => this,
    };
}
