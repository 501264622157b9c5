namespace Galvabex.App.Chrome;

/// <summary>What the close button does, given the tray.</summary>
public static class TrayDecisions
{
    /// <summary>
    /// Closing hides into the tray only when an icon is there to bring the window back and the
    /// preference asks for it; never while Windows is ending the session, which must be let close.
    /// </summary>
    public static bool CloseGoesToTray(bool trayAndPreference, bool sessionEnding) =>
        trayAndPreference && !sessionEnding;
}
