using System;
using System.Threading.Tasks;
using Galvabex.App.Chrome;
using Galvabex.App.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace Galvabex.App
{
    /// <summary>
    /// Provides application-specific behavior.
    /// </summary>
    public partial class App : Application
    {
        private Window? _window;

        /// <summary>
        /// How long launch waits for the window's placement before it goes on regardless, so a
        /// read that never returns cannot keep the window from appearing.
        /// </summary>
        private static readonly TimeSpan PlacementDeadline = TimeSpan.FromMilliseconds(500);

        public App()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates the main window and hands it to <see cref="ShowAsync"/> without waiting on it.
        /// Unless a window capture was requested, a later launch summons this window.
        /// </summary>
        protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            var window = new MainWindow();
            _window = window;

            // A capture run does not answer a second launch.
            if (!WindowShot.Shooting(System.Environment.GetCommandLineArgs()))
            {
                // With no Claim, nothing is registered and later launches are not routed to this
                // window.
                Program.Claim?.OnKnock(window.Summon);
            }

            // Launch does not wait on the placement; ShowAsync bounds that wait itself.
            _ = ShowAsync(window);
        }

        private async Task ShowAsync(MainWindow window)
        {
            try
            {
                // WhenAny completes with whichever task finishes first, so after 500 ms the window
                // goes on even if Placed is still pending.
                await Task.WhenAny(window.Placed, Task.Delay(PlacementDeadline));
            }
            catch (System.Exception)
            {
                // A read that faulted is not grounds to withhold the window.
            }

            // Only a login autostart with a window able to live in the tray starts hidden; the
            // early return also skips Activate and any capture request.
            if (Autostart.StartsInTray(System.Environment.GetCommandLineArgs()) && window.CanStartInTray)
            {
                window.StartInTray();
                return;
            }

            window.Activate();

            string? shot = WindowShot.RequestedPath(System.Environment.GetCommandLineArgs());
            if (shot is not null)
            {
                _ = ShootAndExitAsync(window, shot);
            }
        }

        /// <summary>
        /// Waits for the window to be ready, pauses for the requested delay, saves a capture of the
        /// window to <paramref name="path"/> and exits, whether or not the capture succeeded.
        /// </summary>
        private async Task ShootAndExitAsync(MainWindow window, string path)
        {
            try
            {
                await window.Ready;
                await System.Threading.Tasks.Task.Delay(WindowShot.Delay(System.Environment.GetCommandLineArgs()));
                await window.CaptureAsync(path);
            }
            finally
            {
                // This sits in finally, so a faulted Ready or a failed capture still ends the run
                // instead of leaving the window open.
                Exit();
            }
        }
    }
}
