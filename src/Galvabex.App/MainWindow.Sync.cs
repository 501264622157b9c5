using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Galvabex.App.Auth;
using Galvabex.App.Sync;
using Galvabex.Data;
using Galvabex.Data.Model;
using Galvabex.Telegram;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using WinRT.Interop;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using AppLocalisation = Galvabex.App.Localisation;

namespace Galvabex.App;

public sealed partial class MainWindow : Window
{
    private void PoseIntro()
    {
        string? shot = Diagnostics.WindowShot.Step(_args);
        if (shot is null || Diagnostics.IntroPose.For(shot) is not { } pose) return;

        ShowAuth(pose.State);
        _posed = true;
        if (pose.Route is { } route) _intro?.GoTo(route);
    }

    private void Say(SyncStatus status)
    {
        HeaderStatus.Text = status.Text;
        ToolTipService.SetToolTip(HeaderStatus, status.Text);

        // The tray keeps saying what is happening with the window out of sight,
        // which is when somebody wants to know.
        _tray?.Say(status.Text);

        // Wired once, on the first status after the grid exists, because the grid can be built
        // before the sync service has previews to offer.
        if (_grid is not null && _grid.Previews is null)
        {
            // The little picture for a photo that has not reached this folder
            // yet is fetched from Telegram rather than downloaded.
            _grid.Previews = (row, wanted, token) =>
                _sync?.Previews?.FetchAsync(row.MessageId, row.Id, wanted, token) ?? Task.FromResult<string?>(null);
        }

        // A sync that has settled on a channel it had not settled on before is
        // the moment to ask the mirror to follow it.
        if (!status.Working && _sync?.Channel is { } afterSync && !ReferenceEquals(afterSync, _autoSyncChannel))
        {
            _autoSyncChannel = afterSync;
            RequestAutoSync();
        }

        Describe();
    }

    /// <summary>Tells the controls on both panes who we are talking to.</summary>
    private void Describe()
    {
        bool signedIn = _sync?.SignedIn ?? false;
        _settingsPage?.Describe(_sync?.Account, _sync?.ChatId, signedIn, _sync?.AwaitingChannelChoice == true);
        _menu?.Describe(_sync?.Account, _sync?.Phone, _sync?.AvatarPath, signedIn);
        _accountPage?.Describe(
            Diagnostics.WindowShot.PosedAccount(_args)
                ? Diagnostics.AccountPose.Face
                : new Gallery.AccountFace(
                    _sync?.Account, _sync?.Phone, _sync?.Username, _sync?.AvatarPath,
                    signedIn, _sync?.IsPremium));
    }

    private void ShowAuth(AuthState state)
    {
        // The pose has the window to itself until the next screen is asked for,
        // and TDLib's own answer arriving now would put the login page back.
        if (_posed) return;

        TelegramAuth? auth = _sync?.Auth;
        // Handing the intro the same auth twice is skipped, so only a replaced TelegramAuth is
        // wired up again.
        if (auth is not null && !ReferenceEquals(_intro?.Auth, auth)) _intro?.Use(auth);

        _intro?.Show(state);

        // Ready counts as signed in. During Initializing TDLib is validating the
        // stored session and has not yet given a verdict, so whatever was shown
        // stays. Every other state goes back to the login screen.
        bool signedIn = state is AuthState.Ready || (state is AuthState.Initializing && _signedIn);
        _signedIn = signedIn;
        Columns.Visibility = _signedIn ? Visibility.Visible : Visibility.Collapsed;
        if (_intro is not null) _intro.Visibility = _signedIn ? Visibility.Collapsed : Visibility.Visible;
        ShowSelection();
        if (!_signedIn) _menu?.Hide();

        Describe();
    }

    private Task<StorageChannelCandidate?> ChooseChannelAsync(IReadOnlyList<StorageChannelCandidate> candidates)
    {
        // TDLib is not asking on our thread, and this dialog has to live on it.
        // Declining (null) is the one answer that leads nowhere good, so any
        // failure to even get as far as asking counts as that.
        var chosen = new TaskCompletionSource<StorageChannelCandidate?>(TaskCreationOptions.RunContinuationsAsynchronously);
        bool queued = DispatcherQueue.TryEnqueue(async () =>
        {
            try { chosen.TrySetResult(await AskForChannelAsync(candidates)); }
            catch (Exception) { chosen.TrySetResult(null); }
        });
        // Leaves the dispatcher's own null in place if the dialog's lambda could not be queued at
        // all, so the caller never waits on a task nobody will finish.
        if (!queued) chosen.TrySetResult(null);

        return chosen.Task;
    }

    private async Task<StorageChannelCandidate?> AskForChannelAsync(IReadOnlyList<StorageChannelCandidate> candidates)
    {
        var labels = new List<string>();
        labels.AddRange(candidates.Select(candidate => AppLocalisation.Strings.Format(
            candidate.IsOwnedByThisAccount ? AppLocalisation.Text.ChannelCandidateOwned : AppLocalisation.Text.ChannelCandidate,
            candidate.Title, candidate.Recognised, candidate.Sampled)));

        Shell.BoxChoices choices = new(labels, _mode);

        // Refusing is the dialog's escape, and it leaves the client without a
        // store rather than with a guessed one.
        bool answered = await AskAsync(new Shell.BoxQuestion(
            AppLocalisation.Strings.Of(AppLocalisation.Text.WhichChannelTitle),
            AppLocalisation.Strings.Of(AppLocalisation.Text.NotNow))
        {
            Body = choices,
            Confirm = AppLocalisation.Strings.Of(AppLocalisation.Text.UseThisOne),
            ConfirmByDefault = true,
            Wide = true,
        });

        // A selection past the end of the list, as when nothing was picked, is treated like
        // declining rather than indexing out of range.
        return answered && choices.Selected < candidates.Count ? candidates[choices.Selected] : null;
    }

    /// <summary>
    /// Asks the question in the window's own box, revealing the window first
    /// when it is what is in the way - the box only shows on the window.
    /// Yields <c>false</c> when no box can be shown at all: the window has no
    /// content yet, a pane's own question is already up, or the window is
    /// gone, so a caller must say what its own default is rather than
    /// assume to have been asked.
    /// </summary>
    private async Task<bool> AskAsync(Shell.BoxQuestion question, bool still = false)
    {
        ArgumentNullException.ThrowIfNull(question);
        Shell.Box? box = _box;
        if (box is null) return false;
        // The gate refuses when the box has no XamlRoot, the window is closing or quitting, or a
        // question is already open; Reveal brings a hidden window forward first, since the box
        // cannot show without it.
        switch (Chrome.DialogGate.For(box.XamlRoot is not null, _hidden, _closing || _quitting, box.IsOpen))
        {
            case Chrome.DialogAccess.Refuse:
                return false;
            case Chrome.DialogAccess.Reveal:
                Reveal();
                break;
        }
        // ConfigureAwait(true) keeps the rest on the UI thread, which every caller then touches.
        return await box.AskAsync(question, still).ConfigureAwait(true);
    }

    /// <summary>
    /// Asks for confirmation before logging out.
    /// </summary>
    private async Task ConfirmSignOutAsync()
    {
        // Taken once so a sync replaced while the question is up still gets the sign-out it was
        // asked about.
        SyncService? sync = _sync;
        if (sync is null) return;
        if (!await AskAsync(LogOutQuestion())) return;

        string? failure = await sync.SignOutAsync();
        // A null failure means the sign-out went through; only a message is worth a second box.
        if (failure is null) return;

        await AskAsync(StillSignedInQuestion(failure));
    }

    private static Shell.BoxQuestion LogOutQuestion() => new(
        AppLocalisation.Strings.Of(AppLocalisation.Text.LogOutTitle),
        AppLocalisation.Strings.Of(AppLocalisation.Text.Cancel))
    {
        Words = AppLocalisation.Strings.Of(AppLocalisation.Text.LogOutBody),
        Confirm = AppLocalisation.Strings.Of(AppLocalisation.Text.LogOut),
        Attention = true,
    };

    private static Shell.BoxQuestion StillSignedInQuestion(string failure) => new(
        AppLocalisation.Strings.Of(AppLocalisation.Text.StillSignedInTitle),
        AppLocalisation.Strings.Of(AppLocalisation.Text.Close))
    {
        Words = failure,
    };

    private async Task ReloadAsync()
    {
        if (_library is null) return;
        await _library.RefreshAsync();
        _grid?.Show(_library, _mode);
        ShowPlaceholder();
        RefreshAccount();
    }

    private void ShowPanes()
    {
        // Runs once: a second call after the grid exists would add a duplicate set of panes.
        if (_library is null || _grid is not null) return;

        Grid pane = new();
        Panes.Children.Add(pane);

        _grid = new Gallery.PhotoGrid();
        pane.Children.Add(_grid);

        _viewer = new Gallery.MediaViewer();
        _viewer.UseWindow(() => IsFullScreen, SetFullScreen);
        _viewer.UseSound(Diagnostics.WindowShot.Shooting(_args) ? _sound with { Muted = true } : _sound);
        _viewer.UseVideoSettings(_preferences.VideoAutoplay, _preferences.VideoLoop);
        _viewer.UseMirror((id, token) => _mirror?.FileOfAsync(id, token) ?? Task.FromResult<string?>(null));
        // Discarded tasks here and below run on their own; the handlers do not wait for them.
        _viewer.Vanished += (_, id) => _ = ApplyDeletionAsync(new[] { id });
        _viewer.SoundChanged += (_, sound) => _ = RememberSoundAsync(sound);
        _viewer.UseActions(
            async (id, _) => Gallery.SelectionActions.InTheViewer(
                Gallery.SelectionActions.For(await FactsAsync(new[] { id }, false), Can())),
            (action, id, index) => RunAsync(action, new[] { id }, index),
            request => ShowMenuAsync(request, _viewer));
        Surface.Children.Add(_viewer);

        _mirrorPage = new Gallery.MirrorPage { Visibility = Visibility.Collapsed };
        _mirrorPage.ChooseRequested += async (_, _) => await ChooseFolderAsync();
        _mirrorPage.FillRequested += (_, _) => FillFolderAsync();
        _mirrorPage.RefetchRequested += (_, _) => RewantHeldBackAsync();
        _mirrorPage.AutoSyncFlipped += (_, on) => _ = SetAutoSyncAsync(on);
        Panes.Children.Add(_mirrorPage);

        _downloadsPage = new Gallery.DownloadsPage { Visibility = Visibility.Collapsed };
        _downloadsPage.Show(_downloads);
        _downloadsPage.UsePictures(PictureForAsync);
        _downloadsPage.PauseRequested += (_, _) => PauseDownloads();
        _downloadsPage.ResumeRequested += (_, _) => ResumeDownloadsAsync();
        _downloadsPage.StopRequested += (_, _) => StopDownloads();
        Panes.Children.Add(_downloadsPage);

        _settingsPage = new Gallery.SettingsPage { Visibility = Visibility.Collapsed };
        _settingsPage.ThemeChosen += (_, choice) => _ = ChooseThemeAsync(choice);
        _settingsPage.LanguageChosen += (_, language) => _ = ChooseLanguageAsync(language);
        _settingsPage.LogOutRequested += (_, _) => _ = ConfirmSignOutAsync();
        _settingsPage.ChooseChannelRequested += (_, _) => _sync?.AskForChannelAgain();
        _settingsPage.PreferenceChanged += (_, change) => _ = ChangePreferenceAsync(change);
        _settingsPage.ClearCacheRequested += (_, _) => _ = ClearCacheAsync();
        _settingsPage.UpdateRequested += (_, _) => _ = UpdateNowAsync();
        _settingsPage.ShowPreferences(_preferences, Chrome.Autostart.IsOn());
        Panes.Children.Add(_settingsPage);

        _accountPage = new Gallery.AccountPage { Visibility = Visibility.Collapsed };
        _accountPage.ChooseFolderRequested += (_, _) => SelectPane((int)Shell.ShellPane.MirrorFolder);
        Panes.Children.Add(_accountPage);

        // Removed and re-added so the placeholder is the last child and draws over the panes; hit
        // testing is off so it never swallows their clicks.
        Panes.Children.Remove(Placeholder);
        Panes.Children.Add(Placeholder);
        Placeholder.IsHitTestVisible = false;

        // The order here is the index SelectPane uses, so the account page's request for 2 lands
        // on the mirror page.
        _panes.Clear();
        _panes.Add(pane);
        _panes.Add(_downloadsPage);
        _panes.Add(_mirrorPage);
        _panes.Add(_settingsPage);
        _panes.Add(_accountPage);

        _settingsPage.Select(_choice);
        _settingsPage.Select(_language);
        Repaint();

        _viewer.Closed += (_, index) => _grid?.TakeFocus(index);
        _grid.ItemInvoked += (_, index) => _viewer?.Open(
            _library, () => _sync?.Channel, OpenStreamAsync, index);
        _grid.SelectionChanged += (_, _) => ShowSelection();
        _grid.MenuRequested += (_, request) => _ = ShowMenuAsync(request);
        _grid.Show(_library, _mode);
        _grid.UseScale(_tileScale);
        // What to share is known, so the box should say so rather than waiting
        // for somebody to select again. On the sign-in screen every share is
        // Unavailable, which rules the command out with no further ceremony.
        ShowSelection();

        int startPane = Diagnostics.WindowShot.Pane(_args) ?? (int)Shell.ShellPane.Gallery;
        SelectPane(startPane);

        // A shot of the Transfers tab poses its state rather than waiting for
        // genuine transfers, so every shot shows the same thing.
        if (Diagnostics.WindowShot.PosedTransfers(_args))
        {
            Diagnostics.TransferPose.Fill(_downloads);
            _downloadsPage?.UsePictures((_, _, _) => Task.FromResult<Gallery.DownloadPicture?>(
                new Gallery.DownloadPicture(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "logo.png"), null, null, null)));
            _posed = true;
        }

        // The account pane is posed rather than fetched.
        if (Diagnostics.WindowShot.PosedAccount(_args))
            _posed = true;

        if (Diagnostics.WindowShot.Box(_args) is { } box)
        {
            PoseBox(box);
            _posed = true;
        }

        // And an announcement, which is the other thing a tester would be asked
        // to believe. Posed rather than raised, for the same reason the box is.
        if (Diagnostics.WindowShot.PosedToast(_args))
        {
            Notify(
                Gallery.SelectionText.Saved(12),
                working: false,
                new Shell.ToastAction(AppLocalisation.Strings.Of(AppLocalisation.Text.ToastOpenFolder), () => { }),
                stay: true);
            _posed = true;
        }

        if (Diagnostics.WindowShot.Menu(_args)) _menu?.Show();

        if (Diagnostics.WindowShot.Select(_args) is { } selected)
            _grid.SelectFirst(selected);

        if (Diagnostics.WindowShot.OpenAt(_args) is { } opened)
            _viewer.Open(
                _library, () => _sync?.Channel, OpenStreamAsync, opened);
    }

    private void StartUpdateChecks()
    {
        // Screenshot runs never start the timer, so a shot cannot be disturbed by an update
        // prompt.
        if (_gone || _closing || Diagnostics.WindowShot.Shooting(_args)) return;

        _updateTimer = DispatcherQueue.CreateTimer();
        _updateTimer.IsRepeating = true;
        _updateTimer.Interval = Sync.UpdateCheck.Interval;
        _updateTimer.Tick += (_, _) => _ = CheckForUpdatesAsync(asked: false);

        UseUpdateChecks(asked: false);
    }

    /// <summary>
    /// Keeps the timer and the account's setting agreed, and asks right now
    /// when it is switched on rather than waiting up to a day to honour it.
    /// </summary>
    private void UseUpdateChecks(bool asked)
    {
        if (_preferences.CheckForUpdates)
        {
            _updateTimer?.Start();
            _ = CheckForUpdatesAsync(asked);
        }
        else
        {
            _updateTimer?.Stop();
            // An offer already being downloaded is kept so switching checks off mid-update does
            // not pull it from under the install.
            if (_updating is false) _updateOffer = null;
            ShowUpdate(new Sync.UpdateStatus(Sync.UpdateState.Off, null, null));
        }
    }

    private async Task CheckForUpdatesAsync(bool asked)
    {
        if (_gone || _quitting) return;
        if (_preferences.CheckForUpdates is false)
        {
            ShowUpdate(new Sync.UpdateStatus(Sync.UpdateState.Off, null, null));
            return;
        }

        // Wherever an earlier session last found one to take: a setting rather
        // than the code, so fixing the feed never means shipping a fix to rely on it.
        string? previous = _database is null
            ? null
            : await _database.Settings.GetAsync("update_feed");

        Sync.UpdateStatus status = await Sync.UpdateCheck.LookAsync(previous);
        // Checked again after the await because the window may have closed or the setting been
        // turned off while the feed was being read.
        if (_gone || _quitting) return;
        if (_preferences.CheckForUpdates is false) return;

        // A check somebody asked for gets an answer every time; the ones the
        // timer makes say nothing when the feed cannot be reached.
        if (asked is false && status.State is Sync.UpdateState.Unreachable) return;

        ShowUpdate(status);
        // While an update is running its offer is left as it is, so a later check cannot swap the
        // version being installed.
        if (_updating is false) _updateOffer = status.Offer;

        // An answer somebody asked for is the ask ending.
        if (asked) return;
        // Timer checks may install at once when the arguments ask for it; a check somebody asked
        // for only reports.
        if (_updateOffer is not null && Sync.UpdateCheck.UpdatesAtOnce(_args))
        {
            _ = UpdateNowAsync();
            return;
        }

        AnnounceUpdate();
    }

    /// <summary>
    /// Puts the same answer where somebody who is not reading logs can see it.
    /// </summary>
    private void ShowUpdate(Sync.UpdateStatus status)
    {
        _updateStatus = status;
        _settingsPage?.Say(status);
        _menu?.Say(status);
    }

    /// <summary>
    /// Says something is ready once, and not while somewhere worse is saying
    /// something: an announcement is welcome, a third toast on top of a sync
    /// error and a failed download is not.
    /// </summary>
    private void AnnounceUpdate()
    {
        if (_gone || _quitting || _updating || _hidden) return;
        // Each version is announced once; a later check finding the same version stays quiet.
        if (_updateOffer is not { } offer || _announcedUpdate == offer.Version) return;
        // Only when a toast exists and is not already showing, so nothing covers a message that is
        // up.
        if (_toast is not { IsShowing: false }) return;

        _announcedUpdate = offer.Version;
        Notify(
            AppLocalisation.Strings.Format(AppLocalisation.Text.UpdateAvailable, offer.Version),
            working: false,
            new Shell.ToastAction(AppLocalisation.Strings.Of(AppLocalisation.Text.UpdateNow), () => _ = UpdateNowAsync()),
            stay: false);
    }

    private async Task UpdateNowAsync()
    {
        if (_updating || _quitting || _gone || _updateOffer is not { } offer) return;
        // Set before any await so a second click or toast action returns at the first line instead
        // of downloading twice.
        _updating = true;
        _settingsPage?.Updating(true);

        Notify(AppLocalisation.Strings.Format(AppLocalisation.Text.UpdateDownloading, 0), working: true);
        int said = 0;
        try
        {
            await offer.DownloadAsync(percent => OnUi(() =>
            {
                // Every five so the toast is replaced rather than alarmed:
                // nobody needs to watch a file arrive.
                int shown = Math.Clamp(percent, 0, 100) / 5 * 5;
                if (shown <= said || _quitting) return;

                said = shown;
                Notify(AppLocalisation.Strings.Format(AppLocalisation.Text.UpdateDownloading, shown), working: true);
            })).ConfigureAwait(true);

            // Closing during the download abandons the install; _updating stays true, since the
            // window is ending anyway.
            if (_quitting || _gone) return;

            offer.InstallAfterExit(Sync.UpdateCheck.RestartArgs(_args, _hidden));
        }
        catch (Exception error)
        {
            // A failure clears the flags so the offer can be tried again from settings.
            _updating = false;
            _settingsPage?.Updating(false);
            Notify(AppLocalisation.Strings.Format(AppLocalisation.Text.UpdateFailed, error.Message), working: false);
            return;
        }

        // Reached only after InstallAfterExit succeeded; quitting is what lets the installer run.
        await QuitAsync().ConfigureAwait(true);
    }

    private Task<Stream?> OpenStreamAsync(long messageId, CancellationToken cancellationToken) =>
        _sync?.OpenStreamAsync(messageId, cancellationToken) ?? Task.FromResult<Stream?>(null);

    private async Task FillFolderAsync()
    {
        MirrorController? mirror = _mirror;
        if (mirror is null) return;

        // The page is refreshed after the fill, whether it filled anything or not.
        await RunFillAsync(mirror, false).ConfigureAwait(true);
        _mirrorPage?.Refresh();
    }

    private async Task RestoreMirrorAsync(MirrorController mirror)
    {
        await mirror.RestoreAsync().ConfigureAwait(true);

        // A folder chosen while this was running owns the work now.
        if (ReferenceEquals(mirror, _mirror))
        {
            _mirrorPage?.Refresh();
            RequestAutoSync();
        }
    }

    /// <summary>
    /// Turns automatic filling on from now, or off. Turning it on fills now if
    /// there is room rather than waiting for the next sync to change something.
    /// </summary>
    private async Task SetAutoSyncAsync(bool on)
    {
        MirrorController? mirror = _mirror;
        if (mirror is null) return;

        await WriteAsync(mirror.SetAutoSyncAsync(on)).ConfigureAwait(true);

        // Turning off also drops any owed fill and the pending timer, so nothing starts after the
        // switch is off.
        if (on) RequestAutoSync(now: true);
        else
        {
            _autoSyncOwed = false;
            _autoSyncTimer?.Stop();
        }
    }

    /// <summary>
    /// Keeps the mirror following the channel without being asked.
    /// </summary>
    private void RequestAutoSync(bool now = false)
    {
        // Shots, closing and quitting never start a fill, and neither does a mirror with automatic
        // filling off.
        if (_gone || _closing || _quitting || Diagnostics.WindowShot.Shooting(_args)) return;
        if (_mirror is not { AutoSync: true }) return;

        if (now)
        {
            _autoSyncTimer?.Stop();
            AutoSyncNow();
            return;
        }

        if (_autoSyncTimer is null)
        {
            _autoSyncTimer = DispatcherQueue.CreateTimer();
            // One-shot: the tick fires once per settled burst, then waits for the next request.
            _autoSyncTimer.IsRepeating = false;
            _autoSyncTimer.Interval = Sync.AutoSync.Settle;
            _autoSyncTimer.Tick += (_, _) => AutoSyncNow();
        }

        // Restarted by every request, so a flurry of them settles into a
        // single check.
        _autoSyncTimer.Stop();
        _autoSyncTimer.Start();
    }

    private void AutoSyncNow()
    {
        if (_gone || _closing || _quitting || _mirror is not { } mirror) return;

        SyncService? sync = _sync;
        // Decide weighs the switch, a chosen folder, a known channel, a fill still running and
        // paused downloads; Later records the debt in _autoSyncOwed instead of starting a second
        // fill.
        switch (Sync.AutoSync.Decide(
            mirror.AutoSync, mirror.Root is not null, sync?.Channel is not null,
            _filling is { IsCompleted: false }, _downloads.Summary.IsPaused))
        {
            case Sync.AutoSyncStep.Start:
                _ = FillFolderAsync();
                break;
            case Sync.AutoSyncStep.Later:
                _autoSyncOwed = true;
                break;
        }
    }

    /// <summary>
    /// What one row's picture settles to on the transfers tab: the preview on
    /// disk, a fetched one, or the miniature.
    /// </summary>
    private async Task<Gallery.DownloadPicture?> PictureForAsync(string id, int pixels, CancellationToken token)
    {
        if (_library is null) return null;

        MediaRow? row = await _library.Database.Media.FindByIdAsync(id, token).ConfigureAwait(true);
        if (row is null) return null;

        // An empty path or a file since removed from disk falls through to fetching.
        if (row.PreviewPath is { Length: > 0 } path && File.Exists(path))
            return new Gallery.DownloadPicture(path, null, row.Width, row.Height);

        // A preview not on disk yet is fetched on demand, for the same reason
        // the grid's tiles get one. Best effort: a failed fetch falls through
        // to the miniature.
        if (_sync?.Previews is { } previews)
        {
            try
            {
                if (await previews.FetchAsync(row.MessageId, row.Id, pixels, token).ConfigureAwait(true) is { } fetched)
                    return new Gallery.DownloadPicture(fetched, null, row.Width, row.Height);
            }
            catch (Exception error) when (error is not OperationCanceledException) { }
        }

        byte[]? thumb = row.MiniThumb;
        // With no miniature either, the row has no picture rather than an empty one.
        return thumb is { Length: > 0 }
            ? new Gallery.DownloadPicture(null, thumb, row.Width, row.Height)
            : null;
    }
}
