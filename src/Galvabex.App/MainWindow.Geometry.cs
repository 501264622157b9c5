using System;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Galvabex.App.Chrome;
using Galvabex.App.Gallery;
using Galvabex.App.Localisation;
using Galvabex.App.Shell;
using Galvabex.App.Sync;
using Galvabex.App.Theme;
using Galvabex.Data;
using Galvabex.Data.Model;
using Galvabex.Telegram;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;

namespace Galvabex.App;

public sealed partial class MainWindow : Window
{
    /// <summary>Called for every move, resize and presenter change; any other change is ignored.</summary>
    private void OnWindowChanged(AppWindow sender, AppWindowChangedEventArgs? args)
    {
        // Changes made while the saved placement is still being applied are not recorded, so the
        // restore cannot overwrite the stored geometry with half-applied values.
        if (!_restored || args is null) return;
        if (!args.DidPositionChange && !args.DidSizeChange && !args.DidPresenterChange) return;

        if (args.DidPresenterChange) _carved = null;        // entering or leaving a full screen the mask stops fitting

        // Dragged to another monitor of a different scale: the minimum follows it.
        if (args.DidSizeChange && Math.Abs(Scale() - _minimumScale) > 0.001) ApplyMinimumSize();

        NoteGeometry();
    }

    /// <summary>Rereads the window's state and rectangle and schedules them to be saved.</summary>
    private void NoteGeometry()
    {
        if (_hidden || AppWindow.Presenter is not OverlappedPresenter presenter) return;

        // While maximised only the flag changes; the rectangle kept is the one the window is restored to.
        switch (presenter.State)
        {
            case OverlappedPresenterState.Restored:
                var bounds = new WindowRect(AppWindow.Position.X, AppWindow.Position.Y, AppWindow.Size.Width, AppWindow.Size.Height);
                // The rectangle is stored through WindowGeometry.ToStored with the current scale,
                // so a value saved on one monitor can be brought back on a monitor of another
                // scale.
                _placement = new WindowPlacement(WindowGeometry.ToStored(bounds, Scale()));
                break;
            case OverlappedPresenterState.Maximized:
                // Only the flag is set; the bounds kept from the last restored state are left
                // untouched, so un-maximising returns to them.
                _placement = _placement with { Maximised = true };
                break;
            default:
                return;                                   // a minimised window keeps its geometry
        }

        _dirty = true;
        _saveGeometry.Start();                            // restarts the wait, so only the last move is written
    }

    private void OnSaveTick()
    {
        // The timer keeps ticking until a tick finds nothing new; clearing _dirty before the write
        // lets a move made during the write schedule another save.
        if (!_dirty) { _saveGeometry.Stop(); return; }
        _dirty = false;
        _ = SaveGeometryAsync();
    }

    /// <summary>True while a full screen is on.</summary>
    private bool IsFullScreen => AppWindow.Presenter.Kind == AppWindowPresenterKind.FullScreen;

    /// <summary>Turns the full screen on or off, with the header put away while it is on.</summary>
    private void SetFullScreen(bool on)
    {
        if (on == IsFullScreen) return;

        if (on)
        {
            // The state is remembered before switching, because once the full screen presenter is
            // set there is no OverlappedPresenter left to ask.
            _beforeFullScreen = (AppWindow.Presenter as OverlappedPresenter)?.State ?? OverlappedPresenterState.Restored;
            ShowHeader(false);
            AppWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
        }
        else
        {
            // The overlapped presenter comes back in its restored state, so a window that was
            // maximised before going full screen has to be maximised again below.
            AppWindow.SetPresenter(AppWindowPresenterKind.Overlapped);
            ShowHeader(true);
            ApplyMinimumSize();                             // the full screen's presenter has none of its own
            if (_beforeFullScreen == OverlappedPresenterState.Maximized)
                (AppWindow.Presenter as OverlappedPresenter)?.Maximize();
        }
    }

    /// <summary>Shows or hides the header row.</summary>
    private void ShowHeader(bool on)
    {
        HeaderRow.Height = on ? new GridLength(40) : new GridLength(0);
        Header.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnClosed(object sender, WindowEventArgs args)
    {
        _gone = true;
        _updateTimer?.Stop();
        _box?.Abandon();
        if (_tray is { } tray) { _tray = null; tray.Dispose(); }

        if (_quitting) return;                       // the process was told to end — there is no message loop to post work onto

        // Set before the geometry is saved, and kept on while the databases are being closed in
        // CloseAsync.
        _closing = true;                             // held until the writes have finished

        // The last change before the window goes must be the one that is saved. Stop, rather than only flushing, so
        // a change still pending cannot write over this one once the window has gone.
        AppWindow.Changed -= OnWindowChanged;
        // Reading the geometry once more here captures a change the unhooked handler would
        // otherwise miss; _dirty is then cleared so OnSaveTick cannot write a second time.
        NoteGeometry();
        _saveGeometry.Stop();
        _dirty = false;
        _ = CloseAsync();
    }

    /// <summary>What is finished while the window is leaving.</summary>
    private async Task CloseAsync()
    {
        // The geometry lands before the databases go: it is what the next start reads.
        await SaveGeometryAsync().ConfigureAwait(true);
        // The grid is closed before the library and databases are disposed below, so nothing it
        // shows reads from a closed store.
        _grid?.Close();                                  // before the readers go
        if (_sync is { } sync)
        {
            _sync = null;
            // Errors from shutting down sync are swallowed so the databases below are still
            // disposed.
            try { await sync.DisposeAsync().ConfigureAwait(true); }
            catch (Exception) { }
        }
        _mirror?.Dispose();
        _mirror = null;
        switch (_library)
        {
            // When a library exists it disposes the database it was built on, so the database is
            // disposed directly only when there is no library.
            case not null: _library.Dispose(); break;    // the library owns the database
            case null: _database?.Dispose(); break;
        }
        _library = null;
        _database = null;
        _appDb?.Dispose();
        _appDb = null;
    }

    /// <summary>Writes where the window is, while the database is still open — this is what the next start reads.</summary>
    private async Task SaveGeometryAsync()
    {
        if (_appDb is null) return;
        var rect = _placement.Bounds;
        await WriteAsync(_appDb.Settings.SetManyInt64Async([
            new("window_x", rect.X),
            new("window_y", rect.Y),
            new("window_width", rect.Width),
            new("window_height", rect.Height),
            new("window_maximised", _placement.Maximised ? 1 : 0),
        ])).ConfigureAwait(true);
    }

    /// <summary>A write that raced the window going away finds the database already disposed; that is ignored.</summary>
    private static async Task WriteAsync(Task write)
    {
        try { await write; }
        catch (Exception e) when (e is InvalidOperationException or IOException or DbException) { }
    }

    /// <summary>The window's scale as Win32 reports it — 1 at 96 DPI, 1.5 at 144, and so on.</summary>
    private double Scale()
    {
        var dpi = GetDpiForWindow(WindowNative.GetWindowHandle(this));
        // A DPI of zero falls back to a scale of 1, so no caller divides by zero. For example, 120
        // DPI gives 1.25.
        return dpi == 0 ? 1 : dpi / 96.0;
    }

    private static RectInt32 ToRectInt32(WindowRect rect) => new(rect.X, rect.Y, rect.Width, rect.Height);

    private static WindowRect FromRectInt32(RectInt32 rect) => new(rect.X, rect.Y, rect.Width, rect.Height);

    /// <summary>Lets the Owner pick the folder that kept files are mirrored into.</summary>
    private async Task ChooseFolderAsync()
    {
        if (_mirror is null) return;
        var picker = new FolderPicker { FileTypeFilter = { "*" } };
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));
        var folder = await picker.PickSingleFolderAsync();
        if (folder is null) return;
        await _mirror.UseAsync(folder.Path);
        _mirrorPage?.Refresh();
        RequestAutoSync(false);
    }

    /// <summary>Puts an item's file on the clipboard — as a bitmap for a photo, as a file otherwise.</summary>
    private async Task CopyToClipboardAsync(string id)
    {
        if (_library is not { } library) return;
        try
        {
            var row = await library.Database.Media.FindByIdAsync(id).ConfigureAwait(true);
            if (row is null) return;
            var path = await FileForAsync(id, row.MessageId).ConfigureAwait(true);
            if (path is null)
            {
                Notify(Strings.Of(Text.CouldNotCopy));
                return;
            }
            var file = await StorageFile.GetFileFromPathAsync(path);
            var package = new DataPackage { RequestedOperation = DataPackageOperation.Copy };
            // The item is handled as a photo if either its message kind or its type string says
            // so; the type holds the media type's name, compared exactly.
            if (row.MessageKind == MessageKind.Photo || string.Equals(row.Type, "Photo", StringComparison.Ordinal))
                package.SetBitmap(RandomAccessStreamReference.CreateFromFile(file));
            else
                package.SetStorageItems([file]);
            Clipboard.SetContent(package);
            // Flush keeps the content on the clipboard after the app exits.
            Clipboard.Flush();
            Notify(Strings.Of(Text.CopiedToClipboard));
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Notify(Strings.Of(Text.CouldNotCopy));
        }
    }

    /// <summary>Writes a download's progress onto the status line.</summary>
    private sealed class UiProgress(MainWindow window, Func<int, string> line) : IProgress<int>
    {
        /// <summary>
        /// Report can be called from any thread, so the status line is updated through OnUi.
        /// </summary>
        public void Report(int value) => window.OnUi(() => window.Notify(line(value), true));
    }
}
