using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;

using Windows.Graphics;
using Galvabex.App.Diagnostics;
using Galvabex.App.Gallery;
using Galvabex.App.Localisation;
using Galvabex.App.Shell;
using Galvabex.App.Sync;
using Galvabex.App.Theme;
using Galvabex.Data;
using Galvabex.Data.Model;
using Galvabex.Mirror;

namespace Galvabex.App;

public sealed partial class MainWindow : Window
{
    /// <summary>Raises a toast above the viewer's bar or the grid's edge, whichever is on
    /// screen.</summary>
    private void Notify(string text, bool working = false, ToastAction action = null, bool stay = false)
    {
        switch (_gone ? null : _toast)
        {
            // A gone window raises nothing: a sync or a repeat parse may finish after the
            // window has closed.
            case null: return;
            // The bottom margin lifts the toast clear of the viewer's bar when the viewer is open
            // (72), and otherwise sits it 32 above the grid's edge.
            case var t: t.Margin = new Thickness(24, 0, 24, (_viewer?.IsOpen ?? false) ? 72 : 32); break;
        }
        _toast.Show(text, working, action, stay);
    }

    /// <summary>Lets a finished action's selection go — but only if nothing selected since
    /// then: the progress and the aftermath run while the next work goes on.</summary>
    private void EndSelection(IReadOnlyList<string> ids)
    {
        // A quick count check before building a set: if the counts differ, the selection changed
        // since the action began and must stay. An empty selection leaves nothing to clear.
        if (_grid is not { SelectedCount: > 0 } grid || grid.SelectedCount != ids.Count) return;
        // Ordinal comparison with SetEquals ignores order and duplicates, so the same ids picked
        // in another order still count as the same selection.
        if (new System.Collections.Generic.HashSet<string>(grid.SelectedIds(), StringComparer.Ordinal)
            .SetEquals(ids)) grid.ClearSelection();
    }

    /// <summary>Opens Explorer on a file or a folder; false when it could not start.</summary>
    private static bool Reveal(string path, bool select)
    {
        try
        {
            var explorer = new ProcessStartInfo
            {
                FileName = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.Windows), "explorer.exe"),
                Arguments = select ? $"/select,\"{path}\"" : $"\"{path}\"",
                UseShellExecute = false,
            };
            // The process handle is disposed at once; Explorer runs on its own. A failed start
            // lands in the catch, so callers only ever get a boolean.
            using (Process.Start(explorer)) return true;
        }
        catch (Exception) { return false; }
    }

    /// <summary>the file to show or carry off for one media: the mirror's copy when one
    /// sits in the folder, else the original fetched from the channel. Null when there is
    /// nothing to show.</summary>
    private async Task<string> FileForAsync(string id, long messageId)
    {
        var path = _mirror is { } mirror ? await mirror.FileOfAsync(id).ConfigureAwait(true) : null;
        // A mirror path can be recorded while its file has gone from disk, so existence is checked
        // before falling back to the channel.
        if (path is null || !File.Exists(path))
        {
            if (_sync?.Channel is { } channel)
                path = (await channel.FetchAsync(messageId).ConfigureAwait(true))?.Path;
        }
        // The fetched path is checked again, because a fetch can return a path whose file is not
        // there; the result is null rather than a dead path.
        return path is not null && File.Exists(path) ? path : null;
    }

    /// <summary>wants the originals in the mirror folder, runs a fill for them after any
    /// running one, and reports how many of them are there.</summary>
    private async Task CopyToFolderAsync(IReadOnlyList<string> ids)
    {
        if (_mirror is not { } mirror || ids.Count == 0) return;
        EndSelection(ids);
        Notify(SelectionText.CopyingToFolder(ids.Count), false);
        await mirror.WantAsync(ids).ConfigureAwait(true);
        if (_sync?.Channel is null)
        {
            Notify(Strings.Of(Text.NotConnectedToTelegram));
            return;
        }
        // A running fill finishes first, so this wish gets a run of its own after it.
        if (_filling is { IsCompleted: false } running) try { await running.ConfigureAwait(true); }
        catch (Exception) { }
        await RunFillAsync(mirror, false).ConfigureAwait(true);
        _mirrorPage?.Refresh();
        ShowSelection();
        // The mirror may have been swapped or closed while the fill ran; states from an old
        // controller would report on the wrong folder, so nothing is announced.
        if (!ReferenceEquals(mirror, _mirror)) return;
        IReadOnlyDictionary<string, MirrorState> states;
        try { states = await mirror.StatesAsync(ids).ConfigureAwait(true); }
        catch (Exception ex) when (ex is InvalidOperationException or DbException) { return; }
        var copied = ids.Count(id => states.TryGetValue(id, out var state) && state == MirrorState.Mirrored);
        if (copied == ids.Count)
            Notify(SelectionText.CopiedToFolder(copied), false, new ToastAction(Strings.Of(Text.ToastOpenFolder),
                () => _ = RevealCopiesAsync(mirror, ids)));
        else
            Notify(Strings.Format(Text.CopiedToFolderPartly, copied, ids.Count), false,
                new ToastAction(Strings.Of(Text.ToastDetails), () => SelectPane((int)ShellPane.Downloads)));
    }

    /// <summary>opens what got copied: a lone copy gets its own file highlighted in its
    /// folder, a run gets the mirror's folder itself.</summary>
    private async Task RevealCopiesAsync(MirrorController mirror, IReadOnlyList<string> ids)
    {
        var lone = ids.Count == 1 ? await mirror.FileOfAsync(ids[0]).ConfigureAwait(true) : null;
        if (lone is not null) Reveal(lone, true);
        else if (mirror.Root is { } folder) Reveal(folder, false);
    }

    /// <summary>copies one original out under its own name, with a number on a clash; false
    /// when its file is not there.</summary>
    private async Task<bool> CopyOutAsync(MirrorController mirror, string id, string folder)
    {
        var source = await mirror.FileOfAsync(id).ConfigureAwait(true);
        var name = source is null ? null : Path.GetFileName(source);
        // Without a mirror copy, the library row gives the message id to fetch from the channel
        // and a suggested name. An empty stem falls back to the fetched file's own name.
        if (source is null && _library is { } library &&
            await library.Database.Media.FindByIdAsync(id).ConfigureAwait(true) is { } row)
        {
            source = await FileForAsync(id, row.MessageId).ConfigureAwait(true);
            var (stem, extension) = SaveNames.Suggest(row.FileName, row.MessageKind);
            name = stem.Length > 0 ? stem + extension : source is null ? null : Path.GetFileName(source);
        }
        if (source is null || name is null) return false;
        // Sanitize runs before Disambiguate, so the clash check tests the name that is actually
        // written. The check is made against files already in the target folder.
        var target = SafeFileName.Disambiguate(SafeFileName.Sanitize(name),
            candidate => File.Exists(Path.Combine(folder, candidate)));
        // File.Copy runs off the UI thread; it throws if the target appeared between the check and
        // the copy, and that error reaches the caller.
        await Task.Run(() => File.Copy(source, Path.Combine(folder, target))).ConfigureAwait(true);
        return true;
    }

    /// <summary>shows the original in its folder under the mirror, raising a toast if
    /// there is no file or Explorer could not be started.</summary>
    private async Task ShowInExplorerAsync(string id)
    {
        if (_mirror is not { } mirror) return;
        var path = await mirror.FileOfAsync(id).ConfigureAwait(true);
        if (path is null || !Reveal(path, true))
            Notify(Strings.Of(Text.MirrorFileMissing));
    }

    /// <summary>Asks where the removal reaches — the downloads folder, the channel or both —
    /// and carries it out; a question with no options left says so instead.</summary>
    private async Task DeleteAsync(IReadOnlyList<string> ids)
    {
        ArgumentNullException.ThrowIfNull(ids);
        if (ids.Count == 0) return;
        // Facts are gathered before asking, so the box only offers scopes that still have a copy
        // to remove.
        var question = DeleteConfirmation.For(
            await FactsAsync(ids, false).ConfigureAwait(true), Can());
        if (question.Options.Count == 0)            // every copy already removed
        {
            Notify(Strings.Of(Text.DeleteNothingLeft));
            ShowSelection();
            return;
        }
        DeleteScope? scope = await AskWhereAsync(question).ConfigureAwait(true);
        if (scope is not { } chose) return;
        // The selection is let go only after an answer; a cancelled box leaves it as it was.
        EndSelection(ids);
        // Folder files go first, then the channel messages, so ApplyDeletionAsync reads mirror
        // states after the files have been removed. Without a mirror a folder-only choice does
        // nothing.
        if (chose is DeleteScope.Device or DeleteScope.Everywhere && _mirror is { } mirror)
            await RemoveFilesAsync(mirror, ids).ConfigureAwait(true);
        if (chose is DeleteScope.Cloud or DeleteScope.Everywhere)
            await DeleteMessagesAsync(ids).ConfigureAwait(true);
    }

    /// <summary>Takes the files out of the downloads folder, counting in a working toast.</summary>
    private async Task RemoveFilesAsync(MirrorController mirror, IReadOnlyList<string> ids)
    {
        Notify(Strings.Format(Text.RemovingFromFolder, 0, ids.Count), true);
        var report = await mirror.RemoveFromFolderAsync(ids, new UiProgress(this,
            done => Strings.Format(Text.RemovingFromFolder, done, ids.Count))).ConfigureAwait(true);
        // All removed gives the plain count, none removed its own message; anything between
        // reports removed out of asked.
        Notify(report.Left == 0 ? SelectionText.RemovedFromFolder(report.Removed)
            : report.Removed == 0 ? Strings.Of(Text.RemoveFromFolderNone)
            : Strings.Format(Text.RemoveFromFolderPartly, report.Removed, report.Asked));
        _mirrorPage?.Refresh();
        ShowSelection();
    }

    /// <summary>Deletes the messages from the channel, then settles the library rows of the
    /// ones that went.</summary>
    private async Task DeleteMessagesAsync(IReadOnlyList<string> ids)
    {
        ArgumentNullException.ThrowIfNull(ids);
        if (_sync is not { } sync || _library is null || ids.Count == 0) return;
        Notify(Strings.Format(Text.DeletingFromChannel, 0, ids.Count), true);
        var report = await sync.DeleteFromChannelAsync(ids, new UiProgress(this,
            done => Strings.Format(Text.DeletingFromChannel, done, ids.Count))).ConfigureAwait(true);
        // A null report means no channel connection; a refusal leaves the library untouched, since
        // nothing was deleted.
        if (report is null) { Notify(Strings.Of(Text.NotConnectedToTelegram)); return; }
        if (report.NotAllowed) { Notify(Strings.Of(Text.DeleteFromChannelNotAllowed)); return; }
        // Only the ids the channel confirmed as deleted reach the library, so a partial run never
        // drops rows whose messages still exist.
        await ApplyDeletionAsync(report.Deleted).ConfigureAwait(true);
        Notify(report.Complete
            ? SelectionText.DeletedFromChannel(report.Deleted.Count)
            : Strings.Format(Text.DeleteFromChannelPartly, report.Deleted.Count, report.Asked));
        ShowSelection();
    }

    /// <summary>Splits the deleted ids by their mirror state: some rows only lose their
    /// cloud copy, the others are dropped; then the grid reloads and the viewer follows.</summary>
    private async Task ApplyDeletionAsync(IReadOnlyList<string> deleted)
    {
        if (_library is not { } library || deleted.Count == 0) return;
        // With no mirror every id has no state, so DeletedRows.Split decides from an empty map.
        IReadOnlyDictionary<string, MirrorState> states = _mirror is { } mirror
            ? await mirror.StatesAsync(deleted).ConfigureAwait(true)
            : new Dictionary<string, MirrorState>(StringComparer.Ordinal);
        var fate = DeletedRows.Split(deleted, states);
        if (fate.Unlink.Count > 0) await WriteAsync(library.Database.Media.MarkCloudGoneAsync(fate.Unlink)).ConfigureAwait(true);
        if (fate.Drop.Count > 0) await WriteAsync(library.Database.Media.DeleteAsync(fate.Drop)).ConfigureAwait(true);
        // The shown item is captured before the reload, so the viewer can move on from it once its
        // row may be gone.
        var showing = _viewer?.Showing;
        await ReloadAsync().ConfigureAwait(true);
        _viewer?.FollowAfter(showing);
    }

    private async Task<DeleteScope?> AskWhereAsync(DeleteQuestion question)
    {
        DeleteScope? chosen = null;
        // Clicking an answer records the scope and closes the box; a false result means closed or
        // "not now", and then nothing is deleted even if a scope was stored.
        if (!await AskAsync(DeleteBox(question, scope => { chosen = scope; _box?.Answer(); }), false).ConfigureAwait(true))
            return null;                            // closed or not now — nothing is deleted
        return chosen;                              // null when none of the answers was clicked
    }

    /// <summary>The in-window box asking where a removal reaches, one answer per option.</summary>
    private BoxQuestion DeleteBox(DeleteQuestion question, Action<DeleteScope> choose) =>
        new(question.Title, question.Cancel)
        {
            Body = DeleteAnswers(question, choose),
            Wide = true,
        };

    /// <summary>The question's answers, one per line with what each one does to which copies
    /// said out loud under it — the scope a click names comes back through <paramref name="choose"/>.</summary>
    private StackPanel DeleteAnswers(DeleteQuestion question, Action<DeleteScope> choose)
    {
        var palette = Palette.For(_mode);
        const double inset = 12;
        var list = new StackPanel { Margin = new Thickness(inset, 0, inset, 0) };
        for (var i = 0; i < question.Options.Count; i++)
        {
            var option = question.Options[i];
            // A divider is placed only between answers, never above the first.
            if (i > 0) list.Children.Add(new Border
            {
                Height = 1, Margin = new Thickness(inset, 4, inset, 4),
                Background = new SolidColorBrush(palette.Divider),
            });
            var content = new StackPanel { Spacing = 2 };
            content.Children.Add(new TextBlock
            {
                Text = option.Label,
                FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"), FontSize = 15, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                Foreground = new SolidColorBrush(option.Warns ? palette.AttentionFg : palette.WindowFg),
            });
            content.Children.Add(new TextBlock
            {
                Text = option.Detail, FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"), FontSize = 13, TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(palette.WindowSubTextFg),
            });
            var row = new HandButton
            {
                Content = content, HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(inset, 8, inset, 8), BorderThickness = new Thickness(0), CornerRadius = new CornerRadius(4),
            };
            ButtonFills.Install(row);
            ButtonFills.Paint(row, Palette.StripFill(palette, false), Palette.StripFillOver(palette), Palette.StripFillPressed(palette));
            Box.Ring(row, palette.WindowActiveTextFg);
            // The scope is copied into a local so each click handler keeps its own option.
            var scope = option.Scope;
            row.Click += (_, _) => choose(scope);
            list.Children.Add(row);
        }
        return list;
    }

    /// <summary>Raises one of the boxes for a posed screenshot, at the bottom.</summary>
    private void PoseBox(PosedBox posed)
    {
        var question = posed switch
        {
            PosedBox.Delete => DeleteBox(DeleteConfirmation.For(
                new SelectionFacts(10, 6, 0, true),
                new SelectionAbilities(true, true, true)), _ => { }),
            PosedBox.LogOut => LogOutQuestion(),
            PosedBox.Channel => new BoxQuestion(Strings.Of(Text.WhichChannelTitle), Strings.Of(Text.NotNow))
            {
                Body = new BoxChoices(
                    [Strings.Format(Text.ChannelCandidateOwned, "Galvabex", 120, 120),
                     Strings.Format(Text.ChannelCandidate, "Photos from the trip", 14, 200)], _mode),
                Confirm = Strings.Of(Text.UseThisOne),
                ConfirmByDefault = true,
                Wide = true,
            },
            _ => StillSignedInQuestion(Strings.Of(Text.NotConnectedToTelegram)),
        };
        // The posed box is raised without waiting; its answer is not used.
        _ = AskAsync(question, true);
    }

    /// <summary>The sizes row's chosen square, an outlined tile: everything else is filled.</summary>
    private void PaintTileSizes()
    {
        var p = Palette.For(_mode);
        foreach (var button in _tileButtons)
        {
            // A button without a TileScale tag is never shown as chosen.
            var chosen = button.Tag is TileScale t && t == _tileScale;
            ButtonFills.Paint(button, Palette.StripFill(p, chosen),
                Palette.StripFillOver(p), Palette.StripFillPressed(p));
            if (button.Content is Grid square)
            {
                var stroke = new SolidColorBrush(chosen ? p.WindowFg : p.WindowSubTextFg);
                // The square's outline is drawn by its Border children, so their backgrounds carry
                // the stroke colour.
                foreach (var side in square.Children.OfType<Border>()) side.Background = stroke;
            }
        }
    }

    /// <summary>Rebuilds the grid at the chosen square and writes the choice to the
    /// settings.</summary>
    private async Task ChooseTileScaleAsync(TileScale scale)
    {
        // Choosing the current size rebuilds nothing and writes nothing.
        if (_tileScale == scale) return;
        _tileScale = scale;
        _grid?.UseScale(scale);
        PaintTileSizes();
        // The download track is painted again because a change of scale also restyles it.
        PaintDownloads();
        if (_appDb is { } db)
            await WriteAsync(db.Settings.SetAsync("tile_size", TileScales.Store(scale))).ConfigureAwait(true);
    }

    /// <summary>Remembers the volume and the quiet line in the settings, so the next launch
    /// opens at the same level. A run without a database has nothing to write to; a window
    /// shot writes nothing.</summary>
    private async Task RememberSoundAsync(Sound sound)
    {
        _sound = sound;
        // The new sound is kept in memory even when nothing is written.
        if (_appDb is not { } db || WindowShot.Shooting(_args)) return;
        await WriteAsync(db.Settings.SetManyInt64Async(
            [new("volume", SoundSettings.StoreLevel(sound.Level)),
             new("muted", SoundSettings.StoreMuted(sound.Muted))])).ConfigureAwait(true);
    }

    /// <summary>The download button in the title strip: a slim bar with the file count after
    /// it. A click opens the transfers' pane, and the header is carved again whenever the
    /// track changes size or layout.</summary>
    private void BuildDownloadTrack()
    {
        _downloadBar = new ProgressBar { Minimum = 0, Maximum = 1, Width = 96, Height = 3, VerticalAlignment = VerticalAlignment.Center };
        _downloadCount = new TextBlock { FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"), FontSize = 12, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
        var content = new StackPanel { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal };
        content.Children.Add(_downloadBar);
        content.Children.Add(_downloadCount);
        _downloadButton = new HandButton
        {
            AllowFocusOnInteraction = false,
            Content = content, Padding = new Thickness(12, 4, 12, 4),
            BorderThickness = new Thickness(0), CornerRadius = new CornerRadius(4),
        };
        ButtonFills.Install(_downloadButton);
        _downloadButton.Click += (_, _) => SelectPane((int)ShellPane.Downloads);
        DownloadTrack.Children.Add(_downloadButton);
        // The header is carved again on both size and layout changes, so the carved area keeps
        // matching where the track sits.
        DownloadTrack.SizeChanged += (_, _) => CarveHeader();
        DownloadTrack.LayoutUpdated += (_, _) => CarveHeader();
        _downloads.Changed += (_, _) => PaintDownloads();
        // Painted once now so the track shows the current state before the first Changed event.
        PaintDownloads();
    }
}
