/*
 * Checks the single-instance lock and the main window's pure decisions. A root folder claimed by
 * one instance refuses a second claim and signals the first. Capture arguments are read anywhere
 * on the command line, and a restart keeps the tray and session flags. Stored window placements
 * are scaled and clamped onto the work area, and the close and dialog gates are checked.
 */
using Galvabex.App.Chrome;
using Galvabex.App.Diagnostics;
using Galvabex.App.Sync;

namespace Galvabex.Tests.App.Main;

public class ChromeTests
{
    /// <summary>
    /// A fresh folder name under the temp path on each call, so claims in different tests never
    /// share a root.
    /// </summary>
    private static string NewRoot() => Path.Combine(Path.GetTempPath(), "galvabex-main-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public async Task A_second_claim_on_a_held_root_is_refused_and_knocks_on_the_first_and_a_root_given_up_is_free_again()
    {
        string root = NewRoot();
        using SingleInstance? first = SingleInstance.Claim(root, knock: true);
        Assert.NotNull(first);
        var knocked = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // The callback completes a task, which lets the test wait for the knock without sleeping.
        first.OnKnock(() => knocked.TrySetResult());

        // A trailing separator still names the held root, so this claim is refused and, with knock
        // true, it signals the first.
        Assert.Null(SingleInstance.Claim(root + Path.DirectorySeparatorChar, knock: true));

        // Thirty seconds bounds the wait, so a lost knock fails the test instead of hanging it.
        await knocked.Task.WaitAsync(TimeSpan.FromSeconds(30));
        using SingleInstance? other = SingleInstance.Claim(NewRoot(), knock: true);
        Assert.NotNull(other);

        // Disposing releases the root, so it can be claimed again.
        first.Dispose();
        using SingleInstance? again = SingleInstance.Claim(root, knock: false);
        Assert.NotNull(again);
    }

    [Fact]
    public void The_capture_arguments_are_read_wherever_they_stand()
    {
        // App and MainWindow read the whole command line, the executable first.
        string[] args = ["Galvabex.App.exe", "--toast", "--pane", "Settings", "--box", "logout", "--delay", "250", "--shot", "out.png"];

        Assert.True(WindowShot.Shooting(args));
        Assert.Equal("out.png", WindowShot.RequestedPath(args));
        Assert.Equal(TimeSpan.FromMilliseconds(250), WindowShot.Delay(args));
        Assert.Equal(3, WindowShot.Pane(args));
        Assert.Equal(PosedBox.LogOut, WindowShot.Box(args));
        Assert.True(WindowShot.PosedToast(args));
    }

    [Fact]
    public void A_plain_launch_poses_nothing_and_a_flag_without_its_value_reads_as_absent()
    {
        // --pane and --box carry values that name nothing, and --shot comes last with no path
        // after it.
        string[] args = ["Galvabex.App.exe", "--pane", "Nowhere", "--box", "9", "--shot"];

        Assert.False(WindowShot.Shooting(args));
        Assert.Null(WindowShot.Pane(args));
        Assert.Null(WindowShot.Box(args));
        Assert.Null(WindowShot.Session(args));
        Assert.Equal(WindowShot.DefaultDelay, WindowShot.Delay(args));
        Assert.False(WindowShot.PosedAccount(args));
    }

    [Fact]
    public void An_update_restart_from_the_tray_starts_in_the_tray_on_the_same_session()
    {
        // A restart from the tray keeps --session data and marks the start for the tray.
        string[] restart = UpdateCheck.RestartArgs(["Galvabex.App.exe", "--session", "data"], inTray: true);

        Assert.True(Autostart.StartsInTray(restart));
        Assert.Equal("data", WindowShot.Session(restart));
        Assert.False(Autostart.StartsInTray(UpdateCheck.RestartArgs(["Galvabex.App.exe"], inTray: false)));
    }

    [Fact]
    public void A_stored_placement_is_brought_back_into_a_smaller_screen()
    {
        // Stored from a 2560x1440 screen at 100%, restored on a 1366x768 work area at 125%.
        WindowPlacement stored = WindowGeometry.PlacementFrom(1800, 900, 1600, 1000, 1)!.Value;
        var area = new WindowRect(0, 0, 1366, 728);

        // Scaled by 1.25 and clamped, the stored bounds come out as exactly the work area.
        WindowRect placed = WindowGeometry.Clamp(WindowGeometry.ToPixels(stored.Bounds, 1.25), area, 1.25);

        Assert.True(stored.Maximised);
        Assert.Equal(new WindowRect(0, 0, 1366, 728), placed);
        // Stored at scale 2, the rectangle halves to 100, 50, 800, 600 and fits unchanged at scale
        // 1.
        Assert.Equal(new WindowRect(100, 50, 800, 600),
            WindowGeometry.Clamp(WindowGeometry.ToPixels(WindowGeometry.ToStored(new WindowRect(200, 100, 1600, 1200), 2), 1), area, 1));
        // Too small to be used, it grows to the minimum and stays on screen.
        Assert.Equal(new WindowRect(986, 248, 380, 480), WindowGeometry.Clamp(new WindowRect(1300, 700, 50, 50), area, 1));
    }

    [Fact]
    public void An_incomplete_placement_is_none_and_the_window_opens_centred()
    {
        Assert.Null(WindowGeometry.PlacementFrom(10, 10, null, 600, 0));
        Assert.Null(WindowGeometry.PlacementFrom(10, 10, 0, 600, 0));
        // 1200 × 800 centred: (1560 − 1200) / 2 = 180 and (900 − 800) / 2 = 50.
        Assert.Equal(new WindowRect(180, 50, 1200, 800), WindowGeometry.DefaultIn(new WindowRect(0, 0, 1560, 900), 1));
    }

    [Fact]
    public void Closing_goes_to_the_tray_only_with_an_icon_and_never_while_the_session_ends()
    {
        Assert.True(TrayDecisions.CloseGoesToTray(trayAndPreference: true, sessionEnding: false));
        Assert.False(TrayDecisions.CloseGoesToTray(trayAndPreference: true, sessionEnding: true));
        Assert.False(TrayDecisions.CloseGoesToTray(trayAndPreference: false, sessionEnding: false));
    }

    [Fact]
    public void A_question_is_refused_without_a_box_to_show_it_and_a_hidden_window_is_revealed_first()
    {
        // A hidden window is revealed before asking, and the question is refused when there is no
        // XAML root, the window is closing or a box is already open.
        Assert.Equal(DialogAccess.Ask, DialogGate.For(hasXamlRoot: true, hidden: false, closing: false, boxOpen: false));
        Assert.Equal(DialogAccess.Reveal, DialogGate.For(hasXamlRoot: true, hidden: true, closing: false, boxOpen: false));
        Assert.Equal(DialogAccess.Refuse, DialogGate.For(hasXamlRoot: false, hidden: false, closing: false, boxOpen: false));
        Assert.Equal(DialogAccess.Refuse, DialogGate.For(hasXamlRoot: true, hidden: true, closing: true, boxOpen: false));
        Assert.Equal(DialogAccess.Refuse, DialogGate.For(hasXamlRoot: true, hidden: false, closing: false, boxOpen: true));
    }
}
