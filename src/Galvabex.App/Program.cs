using System.Threading;
using Galvabex.App.Chrome;
using Galvabex.App.Diagnostics;
using Galvabex.App.Shell;
using Galvabex.App.Sync;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Velopack;
using WinRT;

namespace Galvabex.App
{
    internal static class Program
    {
        /// <summary>
        /// Exit code of `--shot` when the data root is already claimed.
        /// </summary>
        internal const int AlreadyRunning = 3;

        /// <summary>Our single claim on the data root.</summary>
        internal static SingleInstance Claim { get; private set; }

        [System.STAThread]
        private static int Main(string[] args)
        {
            // Velopack first, before anything else.
            VelopackApp.Build().Run();

            // In shot mode a taken data root exits with AlreadyRunning rather than 0, so a caller
            // can tell the two apart.
            bool shooting = WindowShot.Shooting(args);

            // Only one instance per data root may run.
            Claim = SingleInstance.Claim(AccountStorage.RootFor(WindowShot.Session(args)), !shooting);
            if (Claim == null)
                return shooting ? AlreadyRunning : 0;

            // COM wrappers must be set up before Application.Start creates any WinRT object.
            WinRT.ComWrappersSupport.InitializeComWrappers();
            Application.Start(_ =>
            {
                // Marshal continuations back onto the UI thread.
                SynchronizationContext.SetSynchronizationContext(
                    new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread()));
                // The App instance is kept alive by the framework once constructed.
                new App();
            });
            return 0;
        }
    }
}
