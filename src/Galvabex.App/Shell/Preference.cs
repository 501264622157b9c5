namespace Galvabex.App.Shell;

/// <summary>One switch on the settings screen.</summary>
public enum Preference
{
    LaunchAtStartup,
    StartMinimised,
    CloseToTray,
    VideoAutoplay,
    VideoLoop,
    CheckForUpdates,
}
