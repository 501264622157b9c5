/*
 * Runs the main window's chrome: the navigation rail and download strip, theme colours, the tray
 * icon and close behaviour, preference changes, the account and cache figures, and window
 * placement. SelectPane is the hub of navigation. It shows one pane, repaints the rail and
 * download strip, hands keyboard focus on, and starts the work that pane needs. RouteKeys passes
 * keys to the open viewer or the grid only when the gallery pane is showing and nothing else
 * claims them. Closing the window either hides it to the tray or goes through QuitAsync, which
 * sets its flags, hides the window, stops the timers, disposes the tray and awaits CloseAsync
 * before exiting. Place fits the saved rectangle to a monitor's work area at the current scale,
 * then records the placement and the minimum size.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;
using Galvabex.App.Chrome;
using Galvabex.App.Diagnostics;
using Galvabex.App.Gallery;
using Galvabex.App.Localisation;
using Galvabex.App.Shell;
using Galvabex.App.Sync;
using Galvabex.App.Theme;
using Galvabex.Data;
using Galvabex.Data.Model;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using Windows.System;
using WinRT.Interop;
using ButtonBase = Microsoft.UI.Xaml.Controls.Primitives.ButtonBase;

namespace Galvabex.App;

public sealed partial class MainWindow
{
    private void PaintDownloads()
    {
        // If any of the three download controls is still null this does nothing, so it can be
        // called before they are built.
        if (_downloadBar == null || _downloadCount == null || _downloadButton == null)
        {
            return;
        }
        var summary = _downloads.Summary;
        var palette = Palette.For(_mode);
        // The progress track shows only while downloads are busy or paused; when idle it is
        // collapsed.
        DownloadTrack.Visibility = summary.IsBusy || summary.IsPaused ? Visibility.Visible : Visibility.Collapsed;
        _downloadBar.Value = summary.Fraction;
        _downloadBar.ShowPaused = summary.IsPaused;
        // The paused state picks the paused-at text and any other state picks the progress text.
        // Both are given Settled and Total, for example 3 and 10.
        _downloadCount.Text = Strings.Format(summary.IsPaused ? Text.DownloadsPausedAt : Text.DownloadsProgress, summary.Settled, summary.Total);
        _downloadCount.Foreground = new SolidColorBrush(palette.WindowSubTextFg);
        ButtonFills.Paint(_downloadButton, Palette.StripFill(palette, false), Palette.StripFillOver(palette), Palette.StripFillPressed(palette));
        ToolTipService.SetToolTip(_downloadButton, Strings.Of(Text.PaneDownloads));
        AutomationProperties.SetName(_downloadButton, Strings.Of(Text.PaneDownloads));
    }

    private void BuildRail()
    {
        RailStack.Margin = new Thickness(0, 6, 0, 0);
        RailStack.Spacing = 24;
        RailButtons.Spacing = 6;
        // The menu button is kept out of _railButtons and _railKeys, so it has no pane index and
        // PaintRail never raises it.
        _railMenu = NewRailButton(Glyph.Menu, Text.MainMenu);
        _railMenu.Click += (_, _) => _menu?.Toggle();
        RailMenu.Children.Add(_railMenu);
        // The order of these calls fixes the pane indexes 0 to 3, because each AddRailButton takes
        // the current count as its index. The order must stay in step with _panes and the
        // ShellPane values.
        AddRailButton(Glyph.Photo, Text.PaneGallery);
        AddRailButton(Glyph.Downloads, Text.PaneDownloads);
        AddRailButton(Glyph.Folder, Text.PaneMirrorFolder);
        AddRailButton(Glyph.Settings, Text.PaneSettings);
        PaintRail();
        PaintTileSizes();
    }

    private static HandButton NewRailButton(string glyph, Text tooltip)
    {
        // The glyph starts transparent and only gets a visible colour when PaintRail runs.
        // Clicking the button does not take keyboard focus away from the grid or viewer.
        var button = new HandButton
        {
            AllowFocusOnInteraction = false,
            Width = 56,
            Height = 56,
            HorizontalAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(0),
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(4),
            Content = new FontIcon
            {
                Glyph = glyph,
                FontSize = 24,
                FontFamily = new FontFamily("Segoe Fluent Icons"),
                Foreground = new SolidColorBrush(Colors.Transparent)
            }
        };
        ButtonFills.Install(button);
        Words(button, tooltip);
        return button;
    }

    private void AddRailButton(string glyph, Text tooltip)
    {
        var button = NewRailButton(glyph, tooltip);
        // The count is read before the Add, so the first button gets 0. Each lambda closes over
        // its own copy of the index.
        var index = _railButtons.Count;
        button.Click += (_, _) => SelectPane(index);
        _railButtons.Add(button);
        _railKeys.Add(tooltip);
        RailButtons.Children.Add(button);
    }

    /// <summary>
    /// Uses the same text for the spoken name and the tooltip.
    /// </summary>
    private static void Words(Button button, Text key) => Words(button, key, key);

    private static void Words(Button button, Text spoken, Text tooltip)
    {
        ToolTipService.SetToolTip(button, Strings.Of(tooltip));
        AutomationProperties.SetName(button, Strings.Of(spoken));
    }

    private void SelectPane(int index)
    {
        // Leaving the gallery closes the viewer. Selecting the gallery again leaves an open viewer
        // as it is.
        if (index != (int)ShellPane.Gallery)
        {
            _viewer?.Close();
        }
        _pane = index;
        // Only the pane at index is made visible; an index outside the list collapses every pane.
        for (var i = 0; i < _panes.Count; i++)
        {
            _panes[i].Visibility = i == index ? Visibility.Visible : Visibility.Collapsed;
        }
        PaintRail();
        PaintTileSizes();
        PaintDownloads();
        ShowPlaceholder();
        ShowSelection();
        // The index is a plain int, so only values that name a ShellPane are passed on to the
        // menu.
        if (Enum.IsDefined((ShellPane)index))
        {
            _menu?.Select((ShellPane)index);
        }
        // Focus is taken only after visibility has changed, so TakeKeyboard sees the new pane.
        TakeKeyboard();
        if (index == (int)ShellPane.MirrorFolder)
        {
            _mirrorPage?.Refresh();
        }
        if (index == (int)ShellPane.Settings)
        {
            // None of the asynchronous calls here are awaited, so SelectPane returns before the
            // update check and the cache size finish.
            Describe();
            CheckForUpdatesAsync(true);
            _settingsPage?.ShowPreferences(_preferences, Autostart.IsOn());
            ShowCacheAsync();
        }
        if (index == (int)ShellPane.Account)
        {
            Describe();
            RefreshAccount();
        }
    }

    private void TakeKeyboard()
    {
        // Order of precedence: nothing once the window is gone, then an open _box on any pane,
        // then only on the gallery pane the open viewer ahead of the grid.
        if (_gone)
        {
            return;
        }
        if (_box is { IsOpen: true })
        {
            _box.TakeKeyboard();
            return;
        }
        if (_pane != (int)ShellPane.Gallery)
        {
            return;
        }
        if (_viewer is { IsOpen: true })
        {
            _viewer.TakeKeyboard();
            return;
        }
        _grid?.TakeKeyboard();
    }

    private void RouteKeys(object sender, KeyRoutedEventArgs e)
    {
        // Keys are handled only on the gallery pane, when signed in, with no box or menu open, and
        // only if nothing has handled them already.
        if (e.Handled || _gone || !_signedIn || _box is { IsOpen: true } || _pane != (int)ShellPane.Gallery || _menu is { IsOpen: true })
        {
            return;
        }
        // Text-entry controls keep their own keystrokes.
        if (e.OriginalSource is TextBox or PasswordBox or RichEditBox or AutoSuggestBox)
        {
            return;
        }
        var viewer = _viewer is { IsOpen: true } open ? open : null;
        // Enter or Space on a button or toggle outside the viewer and grid is left for that
        // control to activate. The same keys on such a control inside the viewer or grid still go
        // to them.
        if ((e.Key == VirtualKey.Enter || e.Key == VirtualKey.Space) && e.OriginalSource is ButtonBase or ToggleSwitch
            && !IsInside(e.OriginalSource, viewer) && !IsInside(e.OriginalSource, _grid))
        {
            return;
        }
        // An open viewer takes keys in place of the grid.
        if (viewer != null)
        {
            viewer.HandleKey(e);
        }
        else
        {
            _grid?.HandleKey(e);
        }
    }

    private static bool IsInside(object element, UIElement? container)
    {
        if (container == null)
        {
            return false;
        }
        // Walks up the visual tree from the element, one parent at a time, until it reaches the
        // root. A source that is not a DependencyObject gives false.
        for (DependencyObject? walk = element as DependencyObject; walk != null; walk = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(walk))
        {
            if (walk == container)
            {
                return true;
            }
        }
        return false;
    }

    private void ShowPlaceholder()
    {
        // A library that is not loaded counts as empty, so the placeholder shows on the gallery
        // pane until items exist.
        Placeholder.Visibility = _pane == (int)ShellPane.Gallery && (_library?.Count ?? 0) == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void PaintRail()
    {
        var palette = Palette.For(_mode);
        if (_railMenu != null)
        {
            // The menu button is always painted in the unraised colours.
            ButtonFills.Paint(_railMenu, Palette.RailFill(palette, false), Palette.RailFillOver(palette, false), Palette.RailFillPressed(palette));
            if (_railMenu.Content is FontIcon glyph)
            {
                glyph.Foreground = new SolidColorBrush(Palette.RailGlyph(palette, false));
            }
        }
        for (var i = 0; i < _railButtons.Count; i++)
        {
            // Only the button whose index equals _pane is raised; a pane with no rail button at
            // that index raises none.
            var raised = i == _pane;
            ButtonFills.Paint(_railButtons[i], Palette.RailFill(palette, raised), Palette.RailFillOver(palette, raised), Palette.RailFillPressed(palette));
            if (_railButtons[i].Content is FontIcon glyph)
            {
                glyph.Foreground = new SolidColorBrush(Palette.RailGlyph(palette, raised));
            }
        }
    }

    private void Apply(ThemeMode mode)
    {
        var p = Palette.For(mode);
        // The tray is only told whether the night theme is in use.
        _tray?.UseTheme(mode == ThemeMode.Night);
        Root.Background = new SolidColorBrush(p.WindowBg);
        Rail.Background = new SolidColorBrush(p.SideBarBg);
        Header.Background = new SolidColorBrush(p.WindowBg);
        Surface.Background = new SolidColorBrush(p.WindowBg);
        Body.Background = new SolidColorBrush(p.WindowBg);
        Brand.Margin = new Thickness(12, 0, 0, 0);
        Logo.Height = 22;
        HeaderTitle.Foreground = new SolidColorBrush(p.WindowFg);
        HeaderTitle.FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI");
        HeaderTitle.FontSize = 15;
        HeaderTitle.Margin = new Thickness(8, 0, 0, 0);
        HeaderStatus.Foreground = new SolidColorBrush(p.WindowSubTextFg);
        HeaderStatus.FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI");
        HeaderStatus.FontSize = 13;
        HeaderStatus.Margin = new Thickness(0, 0, 150, 0);
        Placeholder.Foreground = new SolidColorBrush(p.WindowSubTextFg);
        Placeholder.FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI");
        Placeholder.FontSize = 13;
        // The caption buttons get the same palette through a separate call.
        ApplyCaptionButtons(p);
    }

    // The caption buttons are drawn by the platform, so their colours are set explicitly
    // rather than inherited. Inactive glyphs use the quieter sub-text colour.
    private void ApplyCaptionButtons(Palette palette)
    {
        var buttons = AppWindow.TitleBar;
        buttons.ButtonBackgroundColor = Colors.Transparent;
        buttons.ButtonInactiveBackgroundColor = Colors.Transparent;
        buttons.ButtonForegroundColor = palette.WindowFg;
        buttons.ButtonInactiveForegroundColor = palette.WindowSubTextFg;
        buttons.ButtonHoverBackgroundColor = palette.WindowBgOver;
        buttons.ButtonHoverForegroundColor = palette.WindowFg;
        buttons.ButtonPressedBackgroundColor = palette.WindowBgOver;
        buttons.ButtonPressedForegroundColor = palette.WindowFg;
    }

    private void ShowTray()
    {
        // Create may return null, so the theme call is null-conditional and event wiring stops
        // when there is no tray.
        _tray = TrayIcon.Create(Title, WindowShot.Shooting(_args));
        _tray?.UseTheme(_mode == ThemeMode.Night);
        if (_tray == null)
        {
            return;
        }
        // Tray events are marshalled onto the UI thread through OnUi.
        _tray.OpenRequested += (_, _) => OnUi(Reveal);
        _tray.QuitRequested += (_, _) => OnUi(QuitAsync);
    }

    // Only ever turns into the tray when a tray icon is actually there to restore it.
    private void OnClosing(AppWindow sender, AppWindowClosingEventArgs? args)
    {
        // With no args, or a quit already under way, the close goes ahead untouched.
        if (args == null || _quitting)
        {
            return;
        }
        // While the session is ending the close is left to go ahead rather than answered
        // with an asynchronous quit.
        var ending = TrayIcon.SessionIsEnding();
        // Hiding to the tray needs a showing tray icon and the CloseToTray preference.
        // TrayDecisions makes the final call together with the session-ending state.
        if (TrayDecisions.CloseGoesToTray(_tray?.IsShowing == true && _preferences.CloseToTray, ending))
        {
            args.Cancel = true;
            HideToTray();
            return;
        }
        if (ending)
        {
            return;
        }
        // Any other close is cancelled and handed to QuitAsync, which exits the application itself
        // once cleanup is done.
        args.Cancel = true;
        QuitAsync();
    }

    private void HideToTray()
    {
        // Geometry is noted before hiding so the visible rectangle is the one saved.
        NoteGeometry();
        // The geometry is saved now instead of waiting for the timer, and the dirty flag
        // is cleared so nothing writes it again after the window is gone.
        _saveGeometry.Stop();
        _dirty = false;
        SaveGeometryAsync();
        // _hidden lets QuitAsync skip noting geometry and hiding again.
        _hidden = true;
        AppWindow.Hide();
    }

    private void Reveal()
    {
        // A minimised window is restored first, so showing it brings it back at its normal size.
        if (AppWindow.Presenter is OverlappedPresenter presenter && presenter.State == OverlappedPresenterState.Minimized)
        {
            presenter.Restore();
        }
        _hidden = false;
        AppWindow.Show(true);
        Activate();
        AnnounceUpdate();
    }

    /// <summary>
    /// True only while a tray icon exists and is showing. StartInTray only marks the window hidden
    /// and hides nothing itself.
    /// </summary>
    internal bool CanStartInTray => _tray?.IsShowing == true;

    internal void StartInTray() => _hidden = true;

    private async Task ChangePreferenceAsync(PreferenceChange change)
    {
        // Launch at startup is not kept in _preferences; it lives in Autostart and is written
        // together with the current StartMinimised value.
        if (change.Kind == Preference.LaunchAtStartup)
        {
            Autostart.Set(change.On, _preferences.StartMinimised);
        }
        else
        {
            // Every other kind replaces _preferences with an updated copy from With.
            _preferences = _preferences.With(change.Kind, change.On);
            if (change.Kind == Preference.StartMinimised && Autostart.IsOn())
            {
                // The startup task holds its own copy of the launch arguments, so a different
                // value has to be written back or the next boot would not honour the change.
                Autostart.Set(true, change.On);
            }
            if (change.Kind is Preference.VideoAutoplay or Preference.VideoLoop)
            {
                _viewer?.UseVideoSettings(_preferences.VideoAutoplay, _preferences.VideoLoop);
            }
            if (change.Kind == Preference.CheckForUpdates)
            {
                UseUpdateChecks(true);
            }
            // KeyOf can return null for a kind that is not stored. Nothing is written when there
            // is no database or when WindowShot.Shooting is true. Store turns the bool into the
            // stored integer.
            var key = Preferences.KeyOf(change.Kind);
            if (key != null && _appDb is { } db && !WindowShot.Shooting(_args))
            {
                await WriteAsync(db.Settings.SetInt64Async(key, Preferences.Store(change.On))).ConfigureAwait(true);
            }
        }
        // Runs on every path, so the page always reflects _preferences and the actual autostart
        // state.
        _settingsPage?.ShowPreferences(_preferences, Autostart.IsOn());
    }

    private void RefreshAccount()
    {
        // Counting happens only while the account pane is showing and its page exists.
        if (_pane != (int)ShellPane.Account || _accountPage == null)
        {
            return;
        }
        // A call that arrives mid-count sets _recountAccount, so the loop in ShowAccountAsync runs
        // another pass and two counts never run at once.
        if (_countingAccount)
        {
            _recountAccount = true;
            return;
        }
        ShowAccountAsync();
    }

    private async Task ShowAccountAsync()
    {
        // The page and library are held in locals so that field changes during the awaits cannot
        // swap them out.
        var page = _accountPage;
        var library = _library;
        if (page == null || library == null)
        {
            return;
        }
        // A posed window shows fixed figures instead of counting anything.
        if (WindowShot.PosedAccount(_args))
        {
            page.Show(AccountPose.InCloud, AccountPose.InFolder, AccountPose.Drive);
            return;
        }
        _countingAccount = true;
        try
        {
            do
            {
                _recountAccount = false;
                // The one set of media sizes feeds both the channel total and the folder total.
                var media = await library.Database.Media.SizesAsync().ConfigureAwait(true);
                var mirror = _mirror;
                IReadOnlyList<MirrorPlacement> placements = mirror == null
                    ? Array.Empty<MirrorPlacement>()
                    : await mirror.PlacementsAsync().ConfigureAwait(true);
                // There is no folder without a mirror; in that case the disk query falls back to
                // _root.
                var folder = mirror?.Root;
                var root = _root;
                // Off the calling thread because a space query on a dormant drive can
                // answer very slowly.
                var disk = await Task.Run(() => AccountTotals.DiskOf(folder ?? root)).ConfigureAwait(true);
                // After the awaits the pass stops if the window is gone or the library was
                // replaced; finally still clears the flag.
                if (_gone || library != _library)
                {
                    return;
                }
                page.Show(
                    AccountTotals.InChannel(media),
                    folder == null ? null : AccountTotals.InFolder(media, placements),
                    disk);
            }
            // A refresh that arrived while counting asks for another pass.
            while (_recountAccount && _pane == (int)ShellPane.Account);
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException or DbException)
        {
        }
        finally
        {
            // Clearing the flag here lets a later RefreshAccount start a fresh count.
            _countingAccount = false;
        }
    }

    private async Task ShowCacheAsync()
    {
        // The size is null when there is no sync. The clear action is enabled only when downloads
        // are neither busy nor paused.
        var size = _sync == null ? null : await _sync.CacheSizeAsync().ConfigureAwait(true);
        _settingsPage?.ShowCache(size, !_downloads.Summary.IsBusy && !_downloads.Summary.IsPaused);
    }

    // Refused while anything is downloading. The button is disabled in that case as well,
    // so the guard here only covers a click that was already in flight.
    private async Task ClearCacheAsync()
    {
        var sync = _sync;
        if (sync == null || _downloads.Summary.IsBusy || _downloads.Summary.IsPaused)
        {
            return;
        }
        if (_settingsPage is { } page)
        {
            // Shown disabled while the folder is removed.
            var size = await sync.CacheSizeAsync().ConfigureAwait(true);
            page.ShowCache(size, false);
        }
        // ShowCacheAsync then reads the size again and re-enables the page if downloads are still
        // idle.
        await sync.ClearCacheAsync().ConfigureAwait(true);
        await ShowCacheAsync().ConfigureAwait(true);
    }

    private void OnActivated(object sender, WindowActivatedEventArgs? args)
    {
        // Deactivation is ignored. Focus is taken at low priority so it runs after the activation
        // has been processed.
        if (args?.WindowActivationState == WindowActivationState.Deactivated)
        {
            return;
        }
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => TakeKeyboard());
    }

    internal void Summon()
    {
        // Queued on the dispatcher so it can be called from another thread. The flags are checked
        // when the work runs, not when it is queued.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!_quitting && !_gone)
            {
                Reveal();
            }
        });
    }

    private async Task QuitAsync()
    {
        // Repeat calls return at once, so the cleanup below runs a single time.
        if (_quitting)
        {
            return;
        }
        _quitting = true;
        _closing = true;
        // Unsubscribed first so that hiding the window does not fire the window-changed handling
        // again.
        AppWindow.Changed -= OnWindowChanged;
        // An already hidden window had its geometry noted by HideToTray.
        if (!_hidden)
        {
            NoteGeometry();
            _hidden = true;
            AppWindow.Hide();
        }
        // The geometry timer is stopped and the dirty flag cleared, so no pending geometry save
        // fires during shutdown.
        _saveGeometry.Stop();
        _dirty = false;
        _updateTimer?.Stop();
        _box?.Abandon();
        _tray?.Dispose();
        _tray = null;
        // CloseAsync is awaited before Exit so its work completes first.
        await CloseAsync().ConfigureAwait(true);
        Microsoft.UI.Xaml.Application.Current.Exit();
    }

    // The saved rectangle arrives in the scale it was taken at. If placing the window
    // changes the scale, it is fitted and placed again at the new one.
    private void Place(WindowPlacement? saved)
    {
        // For example, a window placed at scale 1.0 that lands on a 1.5 monitor is fitted again at
        // 1.5 and moved a second time.
        var scale = Scale();
        var bounds = Fit(saved?.Bounds, scale);
        AppWindow.MoveAndResize(ToRectInt32(bounds));
        var changed = Scale();
        // The 0.001 tolerance ignores floating-point noise between two readings of the same scale.
        if (Math.Abs(changed - scale) > 0.001)
        {
            scale = changed;
            bounds = Fit(saved?.Bounds, scale);
            AppWindow.MoveAndResize(ToRectInt32(bounds));
        }
        // The stored rectangle is converted with the scale actually in use after any second
        // placement.
        _placement = new WindowPlacement(WindowGeometry.ToStored(bounds, scale), saved?.Maximised == true);
        ApplyMinimumSize();
        if (saved?.Maximised == true)
        {
            (AppWindow.Presenter as OverlappedPresenter)?.Maximize();
        }
    }

    private WindowRect Fit(WindowRect? saved, double scale)
    {
        // With no saved rectangle the default rectangle for the work area is used; otherwise the
        // saved one is clamped into it.
        var pixels = saved is { } rect ? WindowGeometry.ToPixels(rect, scale) : (WindowRect?)null;
        var area = WorkAreaFor(pixels);
        return pixels is { } wanted ? WindowGeometry.Clamp(wanted, area, scale) : WindowGeometry.DefaultIn(area, scale);
    }

    // The monitor nearest the remembered spot when there is one, otherwise the window's
    // own monitor, falling back to the primary one.
    private WindowRect WorkAreaFor(WindowRect? pixels)
    {
        // A remembered rectangle falls back to the nearest monitor, and the window's own monitor
        // falls back to the primary one.
        var area = pixels is { } spot
            ? DisplayArea.GetFromRect(ToRectInt32(spot), DisplayAreaFallback.Nearest)
            : DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary);
        return FromRectInt32(area.WorkArea);
    }

    // Re-run whenever the scale the window is placed at changes, because the minimum size
    // is given in raw pixels and would otherwise leave the window short of its content on
    // a screen scaled above 100%.
    private void ApplyMinimumSize()
    {
        if (AppWindow.Presenter is not OverlappedPresenter presenter)
        {
            return;
        }
        // The scale used is kept in _minimumScale so it can be compared against later.
        _minimumScale = Scale();
        presenter.PreferredMinimumWidth = WindowGeometry.ToPixels(WindowGeometry.MinimumWidth, _minimumScale);
        presenter.PreferredMinimumHeight = WindowGeometry.ToPixels(WindowGeometry.MinimumHeight, _minimumScale);
    }
}
