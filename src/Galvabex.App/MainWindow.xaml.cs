using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Galvabex.App.Auth;
using Galvabex.App.Chrome;
using Galvabex.App.Diagnostics;
using Galvabex.App.Gallery;
using Galvabex.App.Localisation;
using Galvabex.App.Shell;
using Galvabex.App.Sync;
using Galvabex.App.Theme;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using DispatcherQueueTimer = Microsoft.UI.Dispatching.DispatcherQueueTimer;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TdLib;
using ScrollMode = Microsoft.UI.Xaml.Controls.ScrollMode;
using Windows.Graphics;
using Windows.System;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Galvabex.Data;
using Galvabex.Telegram;
using Microsoft.UI.Xaml.Input;  
using Microsoft.UI.Xaml.Media;   
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;


namespace Galvabex.App;

/// <summary>
/// The window everything else is filled into.
/// It opens to the brand, restores where the user left it, and from
/// then on every pane of the gallery is laid into its surface here.
/// </summary>
public sealed partial class MainWindow : Window
{
    private const int SaveEveryMilliseconds = 1000;

    private readonly string _session;
    private readonly string _root;
    private readonly string? _rehearsal;
    private ThemeMode _mode;
    private Func<string>? _placeholderSays;
    private AppDatabase? _appDb;
    private TileScale _tileScale;
    private long? _lastAccount;
    private long? _openAccount;
    private AccountPaths _paths;
    private Galvabex.Data.GalvabexDatabase? _database;
    private Library? _library;
    private PhotoGrid? _grid;
    private SyncService? _sync;
    private MediaViewer? _viewer;
    private MirrorController? _mirror;
    private MirrorPage? _mirrorPage;
    private DownloadsPage? _downloadsPage;
    private HandButton? _downloadButton;
    private ProgressBar? _downloadBar;
    private TextBlock? _downloadCount;
    private SettingsPage? _settingsPage;
    private AccountPage? _accountPage;
    private bool _countingAccount;
    private bool _recountAccount;
    private Toast? _toast;
    private Box? _box;
    private UpdateStatus? _updateStatus;
    private UpdateOffer? _updateOffer;
    private string? _announcedUpdate;
    private DispatcherQueueTimer? _updateTimer;
    private bool _updating;
    private SystemTheme? _system;
    private CancellationTokenSource? _fill;
    private Task? _filling;
    private bool _resuming;
    private DispatcherQueueTimer? _autoSyncTimer;
    private bool _autoSyncOwed;
    private IChannelReader? _autoSyncChannel;
    private int _pane;
    private MainMenu? _menu;
    private IntroPage? _intro;
    private HandButton? _selectionClear;
    private int _selectionDrawn;
    private TrayIcon? _tray;
    private HandButton? _railMenu;
    private WindowPlacement _placement;
    private double _minimumScale;
    private bool _restored;
    private bool _dirty;
    private bool _closing;
    private bool _hidden;
    private bool _quitting;
    private bool _gone;
    private RectInt32[]? _carved;
    private bool _posed;

    [DllImport("user32.dll", EntryPoint = "GetDpiForWindow", ExactSpelling = true)]
    private static extern uint GetDpiForWindow(nint hwnd);

    private readonly string[] _args = Environment.GetCommandLineArgs();
    private readonly List<Button> _railButtons = new();
    private readonly List<Text> _railKeys = new();
    private readonly List<Button> _tileButtons = new();
    private readonly List<Button> _selectionButtons = new();
    private readonly List<FrameworkElement> _panes = new();
    private readonly DispatcherTimer _saveGeometry = new();
    private readonly TaskCompletionSource _placed =
        new(TaskCreationOptions.RunContinuationsAsynchronously);
    private Language _language = Languages.Default(CultureInfo.CurrentUICulture);
    private ThemeChoice _choice = ThemeChoice.Night;
    private readonly DownloadJournal _downloads = new();
    private Sound _sound = SoundSettings.Default;
    private Preferences _preferences = Preferences.Default;
    private OverlappedPresenterState _beforeFullScreen = OverlappedPresenterState.Restored;
    private bool _signedIn = true;

    public Task Ready { get; private set; } = Task.CompletedTask;

    public MainWindow()
    {
        InitializeComponent();
        Title = "Galvabex";
        _session = WindowShot.Session(_args);
        _root = AccountStorage.RootFor(_session);
        _rehearsal = WindowShot.RehearsalLibrary(_args);

        // The brand owns the window before any state has been read.
        ShowBrand();

        // Opaque, on purpose. A translucent backdrop lets the desktop
        // through, and when that desktop is mostly white the window turns
        // white with it.
        SystemBackdrop = null;
        RailColumn.Width = new GridLength(72);

        // One bar across the top. The window minimises, maximises and
        // closes along the line the pane runs along, and anything drawn
        // left of those buttons by the client is drawn under them. So the
        // caption is given over entirely, and the brand and the window's
        // own buttons instead share the line, where there is room for
        // both. SetTitleBar is what lets the bar move the window.
        HeaderRow.Height = new GridLength(40);
        // Without extending content into the title bar, SetTitleBar would not let the header drag
        // the window.
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(Header);

        BuildRail();
        BuildTileSizes();
        BuildDownloadTrack();
        BuildSelectionBar();
        BuildBox();
        BuildToast();
        BuildShell();

        // Before anything has been asked of the library, the window is
        // still, and says why.
        Says(() => Strings.Of(Text.NoLibraryYet));
        // _mode still holds its default here; RestoreAsync repaints once the stored theme has been
        // read.
        Apply(_mode);
        ApplyMinimumSize();

        Root.SizeChanged += (_, _) => Layout();
        AppWindow.Changed += OnWindowChanged;
        AppWindow.Closing += OnClosing;
        Closed += OnClosed;
        Activated += OnActivated;
        // handledEventsToo is false, so keys a control has already handled never reach RouteKeys.
        Root.AddHandler(Microsoft.UI.Xaml.UIElement.PreviewKeyDownEvent,
                        new KeyEventHandler(RouteKeys),
                        handledEventsToo: false);
        ShowTray();
        // Geometry is saved on a one-second tick rather than on every move or resize event.
        _saveGeometry.Interval = TimeSpan.FromMilliseconds(SaveEveryMilliseconds);
        _saveGeometry.Tick += (_, _) => OnSaveTick();
        // Started from the constructor and kept in Ready, so anything awaiting startup has a task
        // to wait on; the constructor itself does not wait.
        Ready = StartAsync();
    }

    /// <summary>
    /// Completes once the window has been restored to where it was left,
    /// whether or not that restoring succeeded.
    /// </summary>
    public Task Placed => _placed.Task;

    private void ShowBrand()
    {
        try
        {
            string? icon = BrandMark.LocateIcon();
            if (icon is not null)
            {
                AppWindow.SetIcon(icon);
            }

            string? png = BrandMark.Locate();
            if (png is not null)
            {
                Logo.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(png));
            }
        }
        catch (Exception unseen) when (unseen is IOException or UnauthorizedAccessException or UriFormatException)
        {
            // A brand mark is dressing. Its absence must not keep the
            // window from opening; the glyph left behind says the name.
        }
    }

    /// <summary>
    /// Builds the menu and the intro page, once, after the window exists,
    /// and wires them to the window.
    /// </summary>
    private void BuildShell()
    {
        _menu = new MainMenu();
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(_menu, 0);
        Microsoft.UI.Xaml.Controls.Grid.SetColumnSpan(_menu, 2);
        Columns.Children.Add(_menu);

        _intro = new IntroPage { Visibility = Visibility.Collapsed };
        Surface.Children.Add(_intro);
        // The menu reports its pane as an enum; the window keeps panes by index.
        _menu.PaneSelected += (_, pane) => SelectPane((int)pane);
        // When the menu closes, keyboard focus goes back to the window so the key routing keeps
        // working.
        _menu.Closed += (_, _) => TakeKeyboard();
        _menu.NightModeToggled += (_, night) => _ = ChooseThemeAsync(night ? ThemeChoice.Night : ThemeChoice.Day);
        _menu.LogOutRequested += (_, _) => _ = ConfirmSignOutAsync();
        _intro.RetryRequested += (_, _) => _sync?.Retry();
    }

    /// <summary>
    /// Sizes the rail to the width the window now has.
    /// </summary>
    private void Layout()
    {
        double total = Root.ActualWidth;
        // SizeChanged can fire before layout with zero width; measuring then would size the rail
        // from nothing.
        if (total <= 0)
        {
            return;
        }

        var shape = ColumnLayout.Measure(total);
        RailColumn.Width = new GridLength(shape.Rail);
    }

    private async Task StartAsync()
    {
        // The catalogue opens before the library. Everything not of the
        // library - the theme, the window's place, the last account - is
        // in it, and restoring the window needs them before the window
        // has been placed for the first time.
        string? available = null;
        // A catalogue that fails to open leaves _appDb null; RestoreAsync then runs on defaults
        // and the window still opens.
        try
        {
            _appDb = await AppDatabase.OpenAsync(
                GalvabexDirectories.AppDatabaseIn(_root));
        }
        catch (Exception)
        {
        }

        try
        {
            available = await RestoreAsync();
        }
        catch (Exception)
        {
            // The window opens on what came back; the library is looked for anyway.
            available = LibraryToOpen();
        }
        finally
        {
            // Placed completes in every case, including failure, so anything awaiting it is never
            // left hanging.
            _placed.TrySetResult();
        }

        if (available is null)
        {
            ShowNoLibrary();
        }
        else
        {
            try
            {
                // A rehearsal library is opened with no account, so its paths sit beside it rather
                // than in any account's folder.
                long? account = _rehearsal is { Length: > 0 } ? null : _lastAccount;
                Galvabex.Data.GalvabexDatabase opened = await
                    Library.OpenDatabaseAsync(available);
                await UseLibraryAsync(opened, PathsFor(available, account), account);
            }
            catch (Exception failure)
            {
                // This runs before the session exists, so an error escaping it
                // leaves a login window with no box: the window is up, the brand
                // is up, and the only thing able to say so is here.
                ShowLibraryFailure(available, failure);
            }
        }

        // The connection starts even when no library opened, since signing in is what gives an
        // account its library.
        StartSync();
        PoseIntro();
        StartUpdateChecks();
    }

    /// <summary>
    /// Takes what the window was last showing, laid where it was left.
    /// </summary>
    private async Task<string?> RestoreAsync()
    {
        _system ??= new SystemTheme();
        // Subscribed each time RestoreAsync runs, though the SystemTheme itself is created only
        // once.
        _system.Changed += (_, _) => OnUi(() =>
        {
            // The system's mood is followed only while the system is the
            // choice; under Day or Night it does not reach the window.
            if (_choice == ThemeChoice.MatchWindows)
            {
                Repaint();
            }
        });

        WindowPlacement? place = null;
        if (_appDb is { } app)
        {
            IReadOnlyDictionary<string, string> settings =
                await app.Settings.GetManyAsync(
                    AccountStorage.AppDatabaseKeys);
            if (settings.TryGetValue("theme", out string? theme) &&
                Enum.TryParse(theme, ignoreCase: true, out ThemeChoice kept))
            {
                _choice = kept;
            }

            // A language given on the command line wins over the stored one, which in turn wins
            // over the UI culture.
            _language = WindowShot.RequestedLanguage(_args)
                ?? Languages.Parse(settings.GetValueOrDefault("language"),
                    Languages.Default(CultureInfo.CurrentUICulture));
            _tileScale = TileScales.Parse(settings.GetValueOrDefault("tile_size"));

            place = WindowGeometry.PlacementFrom(
                Stored(settings, "window_x"),
                Stored(settings, "window_y"),
                Stored(settings, "window_width"),
                Stored(settings, "window_height"),
                Stored(settings, "window_maximised"));

            _sound = SoundSettings.Parse(
                Stored(settings, "volume"),
                Stored(settings, "muted"));
            _preferences = Preferences.Parse(key => Stored(settings, key));
            _lastAccount = Stored(settings, "last_account");
        }

        Strings.Use(_language);
        Relanguage();
        Repaint();
        Place(place);
        Layout();
        _restored = true;

        return LibraryToOpen();
    }

    /// <summary>
    /// A non-empty rehearsal path is used as given, made absolute; otherwise the last account's
    /// library, or null when none exists.
    /// </summary>
    private string? LibraryToOpen() =>
        _rehearsal is { Length: > 0 } rehearsal
            ? Path.GetFullPath(rehearsal)
            : AccountStorage.ExistingLibraryFor(_root, _lastAccount);

    /// <summary>
    /// Settings are stored as text; a missing key or one that does not parse as an
    /// invariant-culture integer gives null, never an exception.
    /// </summary>
    private static long? Stored(IReadOnlyDictionary<string, string> settings, string key) =>
        settings.TryGetValue(key, out string? value)
        && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long stored)
            ? stored
            : null;

    /// <summary>
    /// Account paths are used only outside a rehearsal and when an account is known; otherwise the
    /// files are placed beside the database path.
    /// </summary>
    private AccountPaths PathsFor(string path, long? account) =>
        _rehearsal is not { Length: > 0 } && account is { } given
            ? AccountStorage.For(_root, given)
            : AccountStorage.Beside(path);

    private void ShowNoLibrary()
    {
        Says(() => Strings.Of(Text.NoLibraryYet));
        Placeholder.TextWrapping = TextWrapping.NoWrap;
        Placeholder.TextAlignment = TextAlignment.Center;
        Placeholder.MaxWidth = double.PositiveInfinity;
        Placeholder.Visibility = Visibility.Visible;

        // With no library, the panes and the rail's buttons are hidden so
        // the window says the one thing it can.
        foreach (FrameworkElement pane in _panes)
        {
            pane.Visibility = Visibility.Collapsed;
        }
        RailButtons.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Says why a library that exists would not open, rather than falling
    /// back to <see cref="ShowNoLibrary"/>, which would present a damaged
    /// database as the state where no account exists yet.
    /// </summary>
    private void ShowLibraryFailure(string path, Exception? failure)
    {
        _openAccount = null;
        // A null failure falls back to the generic unknown-reason text.
        string? reason = failure?.Message;
        Says(() => Strings.Format(Text.LibraryWillNotOpen,
            path,
            reason ?? Strings.Of(Text.LibraryOpenFailureUnknown)));
        Placeholder.TextWrapping = TextWrapping.Wrap;
        Placeholder.TextAlignment = TextAlignment.Center;
        // Unlike the no-library message, which stays on one unbounded line, a failure message
        // carries a path and an error text, so it wraps within a fixed width.
        Placeholder.MaxWidth = 380;
        Placeholder.Visibility = Visibility.Visible;
        foreach (FrameworkElement pane in _panes)
        {
            pane.Visibility = Visibility.Collapsed;
        }
        RailButtons.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Puts the placeholder in front of the window, and keeps hold of it: a
    /// language change rewrites it from this same closure, because the text
    /// is resolved when it is shown and not again afterwards.
    /// </summary>
    private void Says(Func<string> say)
    {
        // The closure is kept, not the string, so that Relanguage can call it again in the new
        // language.
        _placeholderSays = say;
        Placeholder.Text = say();
    }

    private async Task UseLibraryAsync(Galvabex.Data.GalvabexDatabase database,
        AccountPaths paths,
        long? account)
    {
        try
        {
            // If adopting fails, the database opened for it is disposed here and the error
            // rethrown; on success ownership passes to the window, which keeps it in _database.
            _library = await Library.AdoptAsync(database);
        }
        catch
        {
            database.Dispose();
            throw;
        }

        _database = database;
        _paths = paths;
        _openAccount = account;
        _mirror = new MirrorController(
            database,
            paths.MirrorIndex,
            () => _sync?.Channel);
        _mirror.StatusChanged += (_, status) => OnUi(() =>
        {
            _mirrorPage?.Say(status);
            _mirrorPage?.Refresh();
            RefreshAccount();
            if (!status.Working)
            {
                _downloads.Finish();
            }
        });
        _mirror.PassBeginning += (_, pass) =>
        {
            // A pass the fill has been called off for is not one to
            // count: its wanted is the old one.
            CancellationTokenSource? fill = _fill;
            OnUi(() =>
            {
                if (fill is { IsCancellationRequested: true })
                {
                    return;
                }

                // A first pass normally starts a fresh count; while resuming, the journal already
                // holds a total that this pass only extends.
                if (pass.First && !_resuming)
                {
                    _downloads.Begin(pass.Wanted);
                }
                else
                {
                    // A pass the opening missed, or a later one of a fill
                    // already counting: the lines it adds belong to the
                    // fill, whose total is still owed.
                    _downloads.Continue(pass.Wanted);
                }

                // One first pass per library the session opens: the
                // pass an account's first sign-in asked for counts
                // from 0, the ones after it are back in sync.
                if (pass.First)
                {
                    _resuming = false;
                }
            });
        };
        _mirror.Transferred += (_, step) => OnUi(() => _downloads.Note(step));
        _mirror.Progressed += (_, bytes) =>
            OnUi(() => _downloads.Progress(bytes.Id, bytes.Downloaded));
        // Restored from here, because it needs the library.
        RestoreMirrorAsync(_mirror);

        // Read before ShowPanes, which creates the grid on first use; afterwards _grid being
        // non-null means a library was already shown.
        bool firstLibrary = _grid is null;
        ShowPanes();

        // Beside a library that is already being shown, the grid only
        // changes which database it names: the type and size it opened at
        // stay, and so does the pane it was left on.
        if (!firstLibrary)
        {
            _grid?.Show(_library, _mode);
            SelectPane(_pane);
        }
        _mirrorPage?.Show(_mirror);
        RailButtons.Visibility = Visibility.Visible;
        ShowPlaceholder();
    }

    private void CloseLibrary()
    {
        // Viewer and grid are closed before the mirror and library they read from are disposed.
        _viewer?.Close();
        _grid?.Close();
        // The downloads count belongs to the account being closed.
        _downloads.Clear();
        // So does an automatic sync owed to that account.
        _autoSyncOwed = false;
        _autoSyncTimer?.Stop();
        _mirror?.Dispose();
        _mirror = null;
        _library?.Dispose();
        _library = null;
        // _database is only cleared, not disposed; it is the database the library adopted, and the
        // library was disposed just above.
        _database = null;
        _openAccount = null;
        ShowNoLibrary();
    }

    /// <summary>
    /// Starts the connection to Telegram and listens to it for the rest of
    /// the process's life. What the connection finds is not dealt with here:
    /// it is handed to the window on its own dispatcher, as settings and a
    /// library are.
    /// </summary>
    private void StartSync()
    {
        _sync = new SyncService(
            UseAccountAsync,
            ChooseChannelAsync,
            _session);

        _sync.StatusChanged += (_, status) => OnUi(() => Say(status));
        _sync.AuthStateChanged += (_, state) => OnUi(() => ShowAuth(state));
        _sync.LibraryChanged += (_, _) => OnUi(async () =>
        {
            // A changed library cancels any automatic sync owed before the reload, so the reload
            // is not followed by a sync against stale state.
            RequestAutoSync(false);
            await ReloadAsync();
        });

        _sync.StartAsync();
    }

    /// <summary>
    /// The question an account's first sign-in asks, as one that can answer
    /// while the connection is still inside it: the line stays with the
    /// answerer until this comes back, because the next step - the library -
    /// must not begin before there is an answer.
    /// </summary>
    private Task<AccountLibrary?> UseAccountAsync(long userId)
    {
        // RunContinuationsAsynchronously keeps the caller's continuation off the UI thread that
        // sets the result, so the sync side does not resume inline inside the dispatcher callback.
        TaskCompletionSource<AccountLibrary?> answered =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        // TryEnqueue returns false once the dispatcher is shutting down; the answer is then null
        // at once, so the caller is never left awaiting a task that nothing will complete.
        if (!DispatcherQueue.TryEnqueue(async () =>
            {
                try
                {
                    answered.TrySetResult(await OpenAccountAsync(userId));
                }
                catch (Exception)
                {
                    answered.TrySetResult(null);
                }
            }))
        {
            answered.TrySetResult(null);
        }

        return answered.Task;
    }

    private async Task<AccountLibrary?> OpenAccountAsync(long userId)
    {
        // Checked again after MigrateAsync, because the window may begin closing while the
        // migration is awaited.
        if (_closing)
        {
            return null;
        }

        // The rehearsal's destinations were the caller's to name, so they are
        // not mistaken for this session's user's.
        if (_rehearsal is { Length: > 0 })
        {
            // A rehearsal always reuses whichever database is already open and never switches
            // account; with none open it answers null.
            return _database is { } open
                ? new AccountLibrary(open, _paths.Previews)
                : null;
        }

        // A layout an earlier build left on disk is carried across before
        // the account's own files are looked for.
        if (!await MigrateAsync(userId))
        {
            return null;
        }

        if (_closing)
        {
            return null;
        }

        // Those destinations are the account's own, whether or not its files
        // exist yet: an account whose library has never been named is given
        // one there.
        AccountPaths paths = AccountStorage.For(_root, userId);
        // When the account is already open, its database is handed back as it is, with no close
        // and reopen.
        if (!AccountStorage.MustSwitch(_openAccount, userId))
        {
            return _database is { } current
                ? new AccountLibrary(current, paths.Previews)
                : null;
        }

        // The old library is closed before the new database opens, so two accounts' libraries are
        // never held at once; if the open then fails the window is left with no library.
        CloseLibrary();
        try
        {
            Galvabex.Data.GalvabexDatabase database = await Library.OpenDatabaseAsync(paths.Database);
            await UseLibraryAsync(database, paths, userId);
        }
        catch (Exception failure)
        {
            // Not a no-library state: the account exists and the database
            // chose not to open. Hiding that behind the placeholder we use
            // for a missing file is the kind of quiet this shell refuses.
            ShowLibraryFailure(paths.Database, failure);
            return null;
        }

        // The database the library now holds, as it was left by opening.
        Galvabex.Data.GalvabexDatabase? openedDatabase = _database;
        if (openedDatabase is null)
        {
            return null;
        }

        if (_appDb is { } app)
        {
            // The install's own settings are lifted into the account's
            // library, and the account is remembered for the next start.
            try
            {
                await AccountStorage.LiftInstallationSettingsAsync(
                    openedDatabase, app);
            }
            catch (Exception unseen) when (unseen is InvalidOperationException
                or IOException or System.Data.Common.DbException)
            {
                // Best effort: the install may have no values at all yet.
            }

            // Written only after the library opened, so a start never picks an account whose
            // database failed to open.
            await WriteAsync(
                app.Settings.SetInt64Async("last_account", userId));
        }

        return new AccountLibrary(openedDatabase, paths.Previews);
    }

    /// <summary>
    /// Carries a root written by an earlier build across.
    /// </summary>
    private async Task<bool> MigrateAsync(long userId)
    {
        try
        {
            // Migration failures are limited to I/O, access and invalid-operation errors and are
            // reported through the sync status with the accounts folder; any other exception
            // propagates to the caller.
            return AccountStorage.MayOpenAccount(
                await AccountStorage.MigrateAsync(_root, userId));
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException
            or InvalidOperationException)
        {
            Say(new SyncStatus(
                Strings.Format(
                    Text.LibraryCouldNotBeMoved,
                    GalvabexDirectories.AccountsIn(_root),
                    failure.Message),
                false));
            return false;
        }
    }
}
