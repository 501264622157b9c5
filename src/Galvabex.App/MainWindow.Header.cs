using System.Linq;

using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

using Galvabex.App.Diagnostics;
using Galvabex.App.Gallery;
using Galvabex.App.Localisation;
using Galvabex.App.Shell;
using Galvabex.App.Sync;
using Galvabex.App.Theme;
using Galvabex.Data;
using Galvabex.Data.Model;

namespace Galvabex.App;

public sealed partial class MainWindow
{
    /// <summary>Fill what the lists still lack, until <c>pause</c>.</summary>
    private async Task RunFillAsync(MirrorController mirror, bool resuming = false)
    {
        var fill = new CancellationTokenSource();
        try
        {
            var previous = _fill;
            _fill = fill;
            if (resuming)
            {
                _resuming = true;
            }

            var pass = mirror.FillAsync(fill.Token);
            // The first unfinished pass stays recorded; a second pass started while one runs does
            // not replace it, so a resume waits on the pass that was already running.
            if (_filling is null || _filling.IsCompleted)
            {
                _filling = pass;
            }

            try
            {
                await pass.ConfigureAwait(true);
            }
            catch (Exception)
            {
                // Anything could stop a pass: and the rows it marked running
                // would then lie about still going on. A pass that dies still
                // clears them.
                _downloads.Finish();
                // Rethrown after clearing, so the caller still sees why the pass stopped.
                throw;
            }
            finally
            {
                // Only the pass that still owns the slot restores it. A newer pass that took over
                // meanwhile keeps its own source.
                if (ReferenceEquals(_fill, fill))
                {
                    // Hand the slot back to the pass this one replaced, but only while that older
                    // source is still live; a cancelled one is cleared so a later pause or stop
                    // never cancels a token nobody listens to.
                    _fill = previous is { IsCancellationRequested: false } ? previous : null;
                }

                // A resume is finished when the pass ends clean: a summary
                // still reading paused is stopped then.
                if (resuming)
                {
                    // The summary is stopped only if no pause or stop cancelled this pass and it
                    // still reads paused. A pause during the resume leaves it paused.
                    if (_resuming && !fill.IsCancellationRequested && _downloads.Summary.IsPaused)
                    {
                        _downloads.Stop();
                    }

                    _resuming = false;
                }

                // And a sync set aside while the pass ran is run now, unless
                // the pass was cancelled.
                if (_autoSyncOwed && !fill.IsCancellationRequested)
                {
                    _autoSyncOwed = false;
                    RequestAutoSync(now: false);
                }
            }
        }
        finally
        {
            // The source is disposed only after the finally above has read IsCancellationRequested
            // on it. Cancelled first, so a newer pass that holds it as the one it replaced never
            // hands the slot back to a disposed source.
            fill.Cancel();
            fill.Dispose();
        }
    }

    private void PauseDownloads()
    {
        // Nothing is running, so there is nothing to pause: no cancel, and any owed sync still
        // runs.
        if (!_downloads.Summary.IsBusy)
        {
            return;
        }

        // The summary is marked paused before the token is cancelled, so the failing pass finds it
        // paused already.
        _downloads.Pause();
        _fill?.Cancel();
        // A sync owed to the pass is dropped. The pass was cancelled, so its finally would not run
        // that sync either.
        _autoSyncOwed = false;
    }

    private async Task ResumeDownloadsAsync()
    {
        // Only a paused summary with a live mirror can resume. An idle or busy one is left as it
        // is.
        if (_downloads.Summary is not { IsPaused: true } || _mirror is not { } mirror)
        {
            return;
        }

        // A pause withdraws the pending pass as soon as it is asked, so the
        // pass `resume` is about to run may still be the one being withdrawn.
        var cooling = _filling;
        // Awaiting the pass that is still winding down keeps two passes from filling at once. Its
        // failure is swallowed here because a pause caused it.
        if (cooling is { IsCompleted: false })
        {
            try
            {
                await cooling.ConfigureAwait(true);
            }
            catch (Exception)
            {
                // It is stopping anyway.
            }
        }

        await RunFillAsync(mirror, resuming: true).ConfigureAwait(true);
        // The mirror page reads its counts again after the resumed pass has ended, however it
        // ended.
        _mirrorPage?.Refresh();
    }

    private void StopDownloads()
    {
        var summary = _downloads.Summary;
        // A stop applies to a busy or a paused summary; an idle one has nothing to stop.
        if (!summary.IsBusy && !summary.IsPaused)
        {
            return;
        }

        _downloads.Stop();
        _fill?.Cancel();
        _autoSyncOwed = false;
    }

    private async Task ChooseThemeAsync(ThemeChoice choice)
    {
        // The choice is shown and painted before it is stored, so the window changes even when
        // there is no database or the write is slow.
        _choice = choice;
        _settingsPage?.Select(choice);
        Repaint();

        if (_appDb is { } database)
        {
            await WriteAsync(database.Settings.SetAsync("theme", choice.ToString())).ConfigureAwait(true);
        }
    }

    private async Task ChooseLanguageAsync(Language language)
    {
        _language = language;
        // The shell is re-worded only when the language actually changed. The choice is still
        // stored either way.
        if (Strings.Use(language))
        {
            Relanguage();
        }

        _settingsPage?.Select(language);

        if (_appDb is { } database)
        {
            await WriteAsync(
                database.Settings.SetAsync("language", Languages.Store(language))).ConfigureAwait(true);
        }
    }

    /// <summary>Every words a choice of language reaches: the shell's own text,
    /// each page's, and what the sync and the mirror last said.
    /// Paired with <see cref="Repaint"/>, the colours' turn at it.</summary>
    private void Relanguage()
    {
        Retext();
        _grid?.Retext();
        _viewer?.Retext();
        _downloadsPage?.Retext();
        _mirrorPage?.Retext();
        _settingsPage?.Retext();
        _accountPage?.Retext();
        _menu?.Retext();
        _intro?.Retext();
        _sync?.SayAgain();
        _mirror?.SayAgain();

        Describe();

        // And what the last app update said: the settings page, and the menu.
        if (_updateStatus is { } status)
        {
            _settingsPage?.Say(status);
            _menu?.Say(status);
        }
    }

    /// <summary>The words the shell draws itself.</summary>
    private void Retext()
    {
        if (_railMenu is not null)
        {
            Words(_railMenu, Text.MainMenu);
        }

        // Buttons and keys are paired by position; a list that is longer than the other keeps its
        // extra entries untouched.
        for (var i = 0; i < _railButtons.Count && i < _railKeys.Count; i++)
        {
            Words(_railButtons[i], _railKeys[i]);
        }

        var sizes = TileSizeButtons;
        for (var i = 0; i < _tileButtons.Count && i < sizes.Length; i++)
        {
            Words(_tileButtons[i], sizes[i].Key);
        }

        if (_selectionClear is not null)
        {
            Words(_selectionClear, Text.SelectionClear, Text.SelectionClearWithKey);
        }

        foreach (var button in _selectionButtons)
        {
            if (button.Tag is ItemAction action)
            {
                Words(button, ItemMenu.NameOf(action));
            }
        }

        // And the count the selection bar reads back.
        ShowSelection();

        // And the words the placeholder was last given.
        if (_placeholderSays is { } says)
        {
            // The placeholder keeps a function rather than a string, so it can be asked again in
            // the new language.
            Placeholder.Text = says();
        }
    }

    /// <summary>One place that paints the shell from the chosen theme: the
    /// shell's colours, then each page it carries.</summary>
    private void Repaint()
    {
        // Without a system theme source the window falls back to night.
        _mode = _system?.Resolve(_choice) ?? ThemeMode.Night;
        Apply(_mode);
        _grid?.UseTheme(_mode);
        _viewer?.UseTheme(_mode);
        _downloadsPage?.UseTheme(_mode);
        _mirrorPage?.UseTheme(_mode);
        _settingsPage?.UseTheme(_mode);
        _accountPage?.UseTheme(_mode);
        _menu?.UseTheme(_mode);
        _intro?.UseTheme(_mode);
        _box?.UseTheme(_mode);
        PaintRail();
        PaintTileSizes();
        PaintDownloads();
        PaintSelectionBar();
    }

    /// <summary>Run work on the window's UI thread, unless the window has
    /// gone by the time it comes up.</summary>
    private void OnUi(Action work) =>
        DispatcherQueue.TryEnqueue(() =>
        {
            // Work queued before the window closed can still come up after it; the flag makes that
            // work do nothing.
            if (!_gone)
            {
                work();
            }
        });

    /// <inheritdoc cref="OnUi(Action)"/>
    private void OnUi(Func<Task> work) =>
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!_gone)
            {
                // The task is discarded, so a fault in it never reaches this callback.
                _ = work();
            }
        });

    public Task CaptureAsync(string path) => WindowShot.CaptureAsync(Root, path);

    public void UseTheme(ThemeMode mode)
    {
        _mode = mode;
        Apply(mode);
    }

    // --- The tile-size control ---------------------------------------
    // Three borderless 28x28 buttons, each drawn as a grid of its mode's
    // cells per side (four, three and two).

    private void BuildTileSizes()
    {
        TileSizes.Spacing = 4;
        TileSizes.Margin = new Thickness(20, 0, 0, 0);
        foreach (var (scale, cells, key) in TileSizeButtons)
        {
            var button = new HandButton
            {
                AllowFocusOnInteraction = false,
                Width = 28,
                Height = 28,
                Padding = new Thickness(0),
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(4),
                Content = TileSizeIcon(cells),
                Tag = scale
            };

            ButtonFills.Install(button);
            Words(button, key);
            // Copied into a local so each handler holds its own scale.
            var chosen = scale;
            button.Click += (_, _) => _ = ChooseTileScaleAsync(chosen);
            _tileButtons.Add(button);
            TileSizes.Children.Add(button);
        }

        // Any of these three can move the buttons, and each one makes the passthrough regions get
        // worked out again.
        TileSizes.SizeChanged += (_, _) => CarveHeader();
        Header.SizeChanged += (_, _) => CarveHeader();
        TileSizes.LayoutUpdated += (_, _) => CarveHeader();
    }
    
    private void BuildSelectionBar()
    {
        SelectionLead.Margin = new Thickness(8, 0, 0, 0);
        SelectionLead.Spacing = 4;
        SelectionTools.Spacing = 4;

        _selectionClear = HeaderButton(Glyph.Close);
        _selectionClear.Click += (_, _) => _grid?.ClearSelection();
        SelectionLead.Children.Add(_selectionClear);

        SelectionCount.Margin = new Thickness(8, 0, 8, 0);

        foreach (var action in SelectionActions.OnTheBar)
        {
            var button = HeaderButton(ItemMenu.GlyphOf(action));
            button.Tag = action;
            // Each handler holds its own action. The ids are read at click time, so the bar acts
            // on the selection as it is then.
            var chosen = action;
            button.Click += (_, _) =>
                _ = RunAsync(chosen, _grid?.SelectedIds() ?? [], -1);
            _selectionButtons.Add(button);
            SelectionTools.Children.Add(button);
        }

        // Keeps the actions clear of the window's caption buttons.
        SelectionTools.Margin = new Thickness(0, 0, 150, 0);

        SelectionBar.SizeChanged += (_, _) => CarveHeader();
        SelectionBar.LayoutUpdated += (_, _) => CarveHeader();
    }

    private static HandButton HeaderButton(string glyph)
    {
        var button = new HandButton
        {
            AllowFocusOnInteraction = false,
            Width = 28,
            Height = 28,
            Padding = new Thickness(0),
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(4),
            Content = new FontIcon
            {
                Glyph = glyph,
                FontSize = 14,
                FontFamily = new FontFamily("Segoe Fluent Icons")
            }
        };

        ButtonFills.Install(button);
        return button;
    }

    /// <summary>The three mode buttons: the grid size, the cells the icon shows
    /// per side, and each mode's key.</summary>
    private static (TileScale Scale, int Cells, Text Key)[] TileSizeButtons =>
    [
        (TileScale.Small,  4, Text.TilesSmall),
        (TileScale.Medium, 3, Text.TilesMedium),
        (TileScale.Large,  2, Text.TilesLarge)
    ];

    private static Grid TileSizeIcon(int cells)
    {
        // A 14-pixel square with 1-pixel gaps. With four cells per side, that leaves about 2.75
        // pixels per cell.
        var grid = new Grid
        {
             Width = 14,
             Height = 14,
             HorizontalAlignment = HorizontalAlignment.Center,
             VerticalAlignment = VerticalAlignment.Center,
             ColumnSpacing = 1,
             RowSpacing = 1
         };

        for (var i = 0; i < cells; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
        }

        for (var row = 0; row < cells; row++)
        {
            for (var column = 0; column < cells; column++)
            {
                var cell = new Border { CornerRadius = new CornerRadius(1) };
                Grid.SetRow(cell, row);
                Grid.SetColumn(cell, column);
                grid.Children.Add(cell);
            }
        }

        return grid;
    }

    // --- the strip's hit mask --------------------------------------
    // The strip is the window's title bar, where a click would start a drag.
    // The controls it shows are marked as passthrough regions so they take
    // their clicks, and the regions are rebuilt whenever the controls move.

    private void CarveHeader()
    {
        // Before the content has a XamlRoot there is no scale to map with, so nothing is carved.
        if (_gone || Content is not FrameworkElement content || content.XamlRoot is null)
        {
            return;
        }

        // The regions are in physical pixels.
        var scale = content.XamlRoot.RasterizationScale;
        var spans = new List<Windows.Graphics.RectInt32>(_tileButtons.Count + _selectionButtons.Count + 1);

        foreach (var button in HeaderControls())
        {
            // Collapsed or unmeasured controls get no region, so the title bar drags over their
            // space.
            if (button.ActualWidth <= 0 || button.Visibility != Visibility.Visible)
            {
                continue;
            }

            // Each control's own bounds, mapped onto the content.
            var box = button.TransformToVisual(content).TransformBounds(
                new Windows.Foundation.Rect(0, 0, button.ActualWidth, button.ActualHeight));

            // Device-independent units are scaled to physical pixels. For example, at 150% a
            // 28-unit button at x=100 becomes a 42-pixel span at x=150.
            spans.Add(new Windows.Graphics.RectInt32(
                (int)Math.Round(box.X * scale),
                (int)Math.Round(box.Y * scale),
                (int)Math.Round(box.Width * scale),
                (int)Math.Round(box.Height * scale)));
        }

        // Layout passes that move nothing still come here: the same list is
        // not written back.
        if (_carved is { } last && SameRects(last, spans))
        {
            return;
        }

        _carved = spans.ToArray();
        var pointer = InputNonClientPointerSource.GetForWindowId(AppWindow.Id);

        // With no visible controls, the old regions are cleared. Otherwise a stale region would
        // keep catching clicks.
        if (spans.Count == 0)
        {
            pointer.ClearRegionRects(NonClientRegionKind.Passthrough);
        }
        else
        {
            pointer.SetRegionRects(NonClientRegionKind.Passthrough, _carved);
        }
    }

    private static bool SameRects(
        Windows.Graphics.RectInt32[] last, List<Windows.Graphics.RectInt32> next)
    {
        if (last.Length != next.Count)
        {
            return false;
        }

        for (var index = 0; index < last.Length; index++)
        {
            var a = last[index];
            var b = next[index];
            if (a.X != b.X || a.Y != b.Y || a.Width != b.Width || a.Height != b.Height)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>The controls the strip shows now: the downloads button, then
    /// the selection bar's or else the tile sizes'.</summary>
    private IEnumerable<Button> HeaderControls()
    {
        // A hidden strip takes no clicks, so it gets no regions.
        if (Header.Visibility != Visibility.Visible)
        {
            yield break;
        }

        if (_downloadButton is { } downloads && DownloadTrack.Visibility == Visibility.Visible)
        {
            yield return downloads;
        }

        // Selection buttons are given in place of the tile sizes. The strip never shows both sets
        // at once.
        if (SelectionBar.Visibility == Visibility.Visible)
        {
            if (_selectionClear is not null)
            {
                yield return _selectionClear;
            }

            foreach (var button in _selectionButtons)
            {
                yield return button;
            }

            yield break;
        }

        foreach (var button in _tileButtons)
        {
            yield return button;
        }
    }

    // --- The selection bar --------------------------------------------
    // The same strip holds the tile sizes or the selection bar: never both.

    private void ShowSelection()
    {
        // The count is zero outside the gallery or when signed out. That hides the bar even while
        // the grid still holds a selection.
        var n = _signedIn && _pane == (int)ShellPane.Gallery
            ? _grid?.SelectedCount ?? 0 : 0;
        var on = n > 0;
        SelectionBar.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        Brand.Visibility = on ? Visibility.Collapsed : Visibility.Visible;
        TileSizes.Visibility = on ? Visibility.Collapsed : Visibility.Visible;
        HeaderStatus.Visibility =
            on || !_signedIn ? Visibility.Collapsed : Visibility.Visible;

        if (!on)
        {
            // The actions stay hidden until a selection says which of them fit.
            foreach (var button in _selectionButtons)
            {
                button.Visibility = Visibility.Collapsed;
            }

            CarveHeader();
            return;
        }

        SelectionCount.Text = SelectionText.Count(n);
        ToolTipService.SetToolTip(SelectionCount, SelectionCount.Text);

        // What the selection is made of decides which actions the bar shows.
        var ids = _grid?.SelectedIds() ?? [];
        // Each draw takes a new number. A lookup that finishes after a newer draw has started sees
        // the mismatch and leaves the buttons alone.
        _ = ShowSelectionActionsAsync(ids, ++_selectionDrawn);
    }

    /// <summary>Shows the actions of the bar that the selection's ids allow.
    /// A later draw supersedes this one, before or after its lookup.</summary>
    private async Task ShowSelectionActionsAsync(IReadOnlyList<string> ids, int drawn)
    {
        var facts = await FactsAsync(ids, wholeSelection: true).ConfigureAwait(true);
        // A closed grid or a newer draw makes this lookup stale.
        if (_grid is null || drawn != _selectionDrawn)
        {
            return;
        }

        var abilities = Can();
        ItemAction? before = null;
        foreach (var button in _selectionButtons)
        {
            if (button.Tag is not ItemAction action || !SelectionActions.Offers(action, facts, abilities))
            {
                button.Visibility = Visibility.Collapsed;
                continue;
            }

            // An 8-pixel gap goes before the first visible action of each new group. Hidden
            // actions do not break up a group.
            button.Margin = new Thickness(
                before is { } previous && SelectionActions.GroupOf(previous) != SelectionActions.GroupOf(action)
                    ? 8 : 0, 0, 0, 0);
            button.Visibility = Visibility.Visible;
            before = action;
        }

        // The visible buttons have changed, so the regions must be worked out again.
        CarveHeader();
    }

    private void PaintSelectionBar()
    {
        var palette = Palette.For(_mode);
        SelectionBar.Background = new SolidColorBrush(palette.WindowBg);
        SelectionCount.Foreground = new SolidColorBrush(palette.WindowFg);
        SelectionCount.FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI");
        SelectionCount.FontSize = 15;
        if (_selectionClear is not null)
        {
            Paint(_selectionClear, palette);
        }

        foreach (var button in _selectionButtons)
        {
            Paint(button, palette);
        }
    }

    /// <summary>The strip's own fills, with the glyph in the attention colour
    /// for the actions <see cref="SelectionActions.Ends"/> names and the window's
    /// foreground for the rest.</summary>
    private static void Paint(Button button, Palette palette)
    {
        ButtonFills.Paint(button, Palette.StripFill(palette, false), Palette.StripFillOver(palette),
            Palette.StripFillPressed(palette));
        if (button.Content is FontIcon icon)
        {
            icon.Foreground = new SolidColorBrush(
                button.Tag is ItemAction action && SelectionActions.Ends(action)
                    ? palette.AttentionFg : palette.WindowFg);
        }
    }

    // --- The gallery menu ---------------------------------------------

    /// <summary>What this window has to answer the menu with: a mirror folder
    /// to answer for, whether the channel under it can be deleted, and the
    /// app's own trash can.</summary>
    private SelectionAbilities Can() => new(
        MirrorFolderChosen: !string.IsNullOrEmpty(_mirror?.Root),
        ChannelDeletable: _sync?.ChannelDeletable == true,
        DeletionBuilt: true);

    private async Task<SelectionFacts> FactsAsync(IReadOnlyList<string> ids, bool wholeSelection)
    {
        if (_mirror is not { } mirror || ids.Count == 0)
        {
            // Without a mirror or any ids, nothing counts as downloaded or queued.
            return new SelectionFacts(ids.Count, 0, 0, wholeSelection);
        }

        var states = await mirror.StatesAsync(ids).ConfigureAwait(true);
        var downloaded = 0;
        var queued = 0;
        foreach (var id in ids)
        {
            // An id the mirror has no state for counts toward the total only.
            if (!states.TryGetValue(id, out var state))
            {
                continue;
            }

            if (state == MirrorState.Mirrored)
            {
                downloaded++;
            }
            else if (state == MirrorState.Declined)
            {
                queued++;
            }
        }

        return new SelectionFacts(ids.Count, downloaded, queued, wholeSelection);
    }

    private async Task ShowMenuAsync(GridMenuRequest request, FrameworkElement? over = null)
    {
        // The menu falls back to the grid when no element was given. With neither, no menu is
        // shown.
        var placed = over ?? _grid;
        if (placed is null)
        {
            return;
        }

        var facts = await FactsAsync(request.Ids, request.WholeSelection).ConfigureAwait(true);

        // The viewer's own menu gets the actions that fit a single open item.
        var actions = SelectionActions.For(facts, Can());
        ItemMenu.Show(
            placed, request.At,
            ReferenceEquals(placed, _viewer) ? SelectionActions.InTheViewer(actions) : actions,
            _mode, action => _ = RunAsync(action, request.Ids, request.Index));
    }

    /// <summary>The gallery menu's picks. Every one acts on the ids it was
    /// handed, however the selection has moved since.</summary>
    private async Task RunAsync(ItemAction action, IReadOnlyList<string> ids, int index)
    {
        switch (action)
        {
            case ItemAction.Open:
                // Open needs a real index and a library to page through; a call from the selection
                // bar passes -1.
                if (index >= 0 && _library is { } library)
                {
                    _viewer?.Open(library, () => _sync?.Channel, OpenStreamAsync, index);
                }

                break;

            case ItemAction.Select:
                if (index >= 0)
                {
                    _grid?.Select(index);
                }

                break;

            // Copy to clipboard and show in folder take a single item only. With more ids, they
            // match no case and do nothing.
            case ItemAction.CopyImage when ids.Count == 1:
                await CopyToClipboardAsync(ids[0]).ConfigureAwait(true);
                break;

            case ItemAction.CopyToFolder:
                await CopyToFolderAsync(ids).ConfigureAwait(true);
                break;

            case ItemAction.SaveACopy:
                await SaveCopyAsync(ids).ConfigureAwait(true);
                break;

            case ItemAction.ShowInExplorer when ids.Count == 1:
                await ShowInExplorerAsync(ids[0]).ConfigureAwait(true);
                break;

            case ItemAction.Delete:
                await DeleteAsync(ids).ConfigureAwait(true);
                break;
        }
    }

    /// <summary>The box: a page of its own over every row of the window; when it
    /// closes, the window takes the keyboard back.</summary>
    private void BuildBox()
    {
        _box = new Box();
        // Spans every row present when the box is built, and at least one. Rows added later are
        // not covered.
        Grid.SetRowSpan(_box, Math.Max(1, Root.RowDefinitions.Count));
        Root.Children.Add(_box);
        // Without this, the keyboard would stay with the closed box's elements.
        _box.Closed += (_, _) => TakeKeyboard();
    }

    /// <summary>The shell's own toast, spanning every row of the window.</summary>
    private void BuildToast()
    {
        _toast = new Toast(DispatcherQueue);
        Grid.SetRowSpan(_toast, Math.Max(1, Root.RowDefinitions.Count));
        Root.Children.Add(_toast);
    }
}
