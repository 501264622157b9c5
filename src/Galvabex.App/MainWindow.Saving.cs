/*
 * Copies media out to places the user picks, and asks the mirror again for items it held back.
 * SaveCopyAsync sends a single id to SaveAsAsync, which opens a save dialog. For several ids it
 * asks for a folder and copies each one through CopyOutAsync. Both save paths clear the selection
 * once a target is chosen, then report through Notify toasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Galvabex.Data;
using Galvabex.Data.Model;
using Galvabex.Telegram;
using Galvabex.App.Chrome;
using Galvabex.App.Gallery;
using Galvabex.App.Localisation;
using Galvabex.App.Shell;
using Galvabex.App.Sync;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;
using Button = Microsoft.UI.Xaml.Controls.Button;
using Image = Microsoft.UI.Xaml.Controls.Image;

namespace Galvabex.App;

public sealed partial class MainWindow : Window
{
    private static class Glyph
    {
        public const string Photo = "\uE91B";
        public const string Folder = "\uE8B7";
        public const string Settings = "\uE713";
        public const string Downloads = "\uE896";
        public const string Menu = "\uE700";
        public const string Close = "\uE8BB";
    }

    /// <summary>
    /// Ask the mirror again for the items it held back, then fill in what it now wants.
    /// </summary>
    private async Task RewantHeldBackAsync()
    {
        // The field is read once, so every step after the awaits uses the same controller.
        MirrorController mirror = _mirror;
        if (mirror == null) return;
        try { await mirror.RewantHeldBackAsync().ConfigureAwait(true); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _mirrorPage?.Say(new MirrorStatus(Strings.Format(Text.MirrorFailed, ex.Message), false));
            return;
        }
        // The page is refreshed before the fill so it shows the new wants, and again once the fill
        // finishes.
        _mirrorPage?.Refresh();
        await RunFillAsync(mirror, false).ConfigureAwait(true);
        _mirrorPage?.Refresh();
    }

    private async Task SaveAsAsync(string id)
    {
        Library library = _library;
        if (library == null) return;
        MediaRow row = await library.Database.Media.FindByIdAsync(id).ConfigureAwait(true);
        if (row == null) return;
        (string name, string extension) = SaveNames.Suggest(row.FileName, row.MessageKind);
        var picker = new FileSavePicker
        {
            SuggestedStartLocation = row.MessageKind == MessageKind.Video
                ? PickerLocationId.VideosLibrary
                : PickerLocationId.PicturesLibrary,
            SuggestedFileName = name,
        };
        // The only file type is labelled by the bare upper-case extension, so ".mp4" gives "MP4"
        // with the list holding ".mp4".
        picker.FileTypeChoices.Add(extension.TrimStart('.').ToUpperInvariant(), new List<string>(1) { extension });
        // Desktop WinUI pickers must be tied to the window handle before they are shown.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));
        StorageFile target = await picker.PickSaveFileAsync();
        if (target == null) return;
        EndSelection([id]);
        Notify(Strings.Of(Text.SavingAs), true);
        try
        {
            // A null path means the file could not be obtained, and that is reported as a failed
            // save.
            string source = await FileForAsync(id, row.MessageId).ConfigureAwait(true);
            if (source == null)
            {
                Notify(Strings.Of(Text.SaveAsFailed), false);
                return;
            }
            // The copy runs off the UI thread and overwrites any file already at the chosen path.
            await Task.Run(() => File.Copy(source, target.Path, true)).ConfigureAwait(true);
            string saved = target.Path;
            Notify(SelectionText.Saved(1), false,
                new ToastAction(Strings.Of(Text.ToastShowInFolder), () => Reveal(saved, true)));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Notify(Strings.Of(Text.SaveAsFailed), false);
        }
    }

    private async Task SaveCopyAsync(IReadOnlyList<string> ids)
    {
        // A single id goes to the save-as dialog, so that path does not need the mirror.
        if (ids.Count == 1) { await SaveAsAsync(ids[0]).ConfigureAwait(true); return; }
        MirrorController mirror = _mirror;
        if (mirror == null || ids.Count == 0) return;
        // The folder picker needs at least one filter entry, and "*" allows any file type.
        var picker = new FolderPicker { FileTypeFilter = { "*" } };
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));
        StorageFolder folder = await picker.PickSingleFolderAsync();
        if (folder == null) return;
        EndSelection(ids);
        int saved = 0;
        for (int index = 0; index < ids.Count; index++)
        {
            // Progress counts from one, so the third of five items shows 3 and 5.
            Notify(Strings.Format(Text.SavingCopies, index + 1, ids.Count), true);
            try { if (await CopyOutAsync(mirror, ids[index], folder.Path).ConfigureAwait(true)) saved++; }
            catch (Exception)
                // One file failing to download does not cancel the rest.
            { }
        }
        string path = folder.Path;
        // With 5 ids, 5 saved shows the saved text, 0 shows the none-saved text, and 2 shows the
        // partial text with 2 and 5. The open-folder action appears only when at least one file
        // was saved.
        Notify(saved == ids.Count ? SelectionText.Saved(saved)
            : saved == 0 ? Strings.Of(Text.SaveCopyNoneSaved)
            : Strings.Format(Text.SaveCopyPartly, saved, ids.Count),
            false,
            saved > 0 ? new ToastAction(Strings.Of(Text.ToastOpenFolder), () => Reveal(path, false)) : null);
    }
}
