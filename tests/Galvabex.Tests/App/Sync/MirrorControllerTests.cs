/*
 * Drives MirrorController against TelegramStandIn with a signed-in SyncService. The tests check
 * that fills copy channel files into a folder and that pause, stop and resume carry a
 * DownloadJournal across fills. They also check that a fresh index adopts files already in the
 * folder, and that channel deletions leave the library keeping only the rows whose files the
 * folder still holds. The helpers at the end build the controller on the account's storage paths,
 * wire the journal to the controller's events the way the window does, and settle library rows
 * after a channel delete.
 */
using Galvabex.App.Sync;
using Galvabex.Data.Model;
using Galvabex.Mirror;
using Galvabex.Tests.Telegram;

namespace Galvabex.Tests.App.Sync;

[Collection("TelegramStandIn")]
public sealed class MirrorControllerTests
{
    [Fact]
    public async Task AFillCopiesEveryFileOfTheLibraryIntoTheFolder()
    {
        await using var world = new TelegramStandIn();
        // Post returns each source file's path, kept here to compare bytes with the mirrored
        // copies.
        string[] sources = [world.Post("Galvabex", "beach.jpg", 3), world.Post("Galvabex", "dive.mp4", 2, 90_000), world.Post("Galvabex", "notes.pdf", 1)];
        await using var signed = await SignedInSync.StartAsync(world);
        using var mirror = await MirrorAsync(signed);
        // With resuming false, the first pass begins a fresh journal rather than continuing one.
        var journal = JournalOf(mirror, resuming: () => false);

        var report = await mirror.FillAsync();

        Assert.Equal(3, report!.Published);
        Assert.Equal(new DownloadSummary(3, 3, 0, 0, 0), journal.Summary);
        Assert.All(journal.Rows, row => Assert.Equal(TransferState.Done, row.State));
        foreach (var link in await signed.Library.Media.LinkedMessagesAsync())
        {
            // Each library id starts with the posted file name followed by an underscore, which
            // pairs every link with its source file.
            var source = sources.Single(path => link.Id.StartsWith(Path.GetFileName(path) + "_", StringComparison.Ordinal));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes((await mirror.FileOfAsync(link.Id))!));
        }
        Assert.Equal(3, (await mirror.CountsAsync())[MirrorState.Mirrored]);
    }

    [Fact]
    public async Task APausedFillCarriesOnWhenResumedAndAStoppedOneLeavesTheRestToTheNext()
    {
        await using var world = new TelegramStandIn();
        world.Post("Galvabex", "a.jpg", 3);
        world.Post("Galvabex", "b.jpg", 2);
        world.Post("Galvabex", "c.jpg", 1);
        await using var signed = await SignedInSync.StartAsync(world);
        using var mirror = await MirrorAsync(signed);
        var resuming = false;
        var journal = JournalOf(mirror, () => resuming);
        var statuses = new List<MirrorStatus>();
        mirror.StatusChanged += (_, status) => statuses.Add(status);

        // Halted after its first file as the window halts it: the journal first, then the pass's token.
        async Task<MirrorPassReport?> HaltedAfterOneAsync(Action halt)
        {
            using var fill = new CancellationTokenSource();
            void Once(object? sender, TransferStep step)
            {
                // The token check makes this fire only once: the first Done step halts the journal
                // and then cancels the fill, and later Done steps find the token already
                // cancelled.
                if (step.State == TransferState.Done && !fill.IsCancellationRequested) { halt(); fill.Cancel(); }
            }
            mirror.Transferred += Once;
            try { return await mirror.FillAsync(fill.Token); }
            finally { mirror.Transferred -= Once; }
        }

        // A cancelled fill returns null instead of a report.
        Assert.Null(await HaltedAfterOneAsync(journal.Pause));

        Assert.True(journal.Summary.IsPaused);
        // Even with every other input favourable, a paused journal makes AutoSync decide to do
        // nothing.
        Assert.Equal(AutoSyncStep.Nothing, AutoSync.Decide(on: true, folder: true, channel: true, running: false, paused: journal.Summary.IsPaused));
        Assert.Equal((3, 1), (journal.Summary.Total, journal.Summary.Done));
        // One file is mirrored and two are still wanted.
        Assert.Equal((1, 2), ((await mirror.CountsAsync())[MirrorState.Mirrored], (await mirror.CountsAsync())[MirrorState.Wanted]));

        // With resuming true, the next fill's first pass continues the paused journal, so Total
        // stays at 3 while Done rises to 2.
        resuming = true;
        Assert.Null(await HaltedAfterOneAsync(journal.Stop));

        // A stop leaves the summary halted as Stopped, neither busy nor paused, and the last
        // status carries the localised stopped text with Working false.
        Assert.Equal((DownloadHalt.Stopped, false, false), (journal.Summary.Halt, journal.Summary.IsBusy, journal.Summary.IsPaused));
        Assert.Equal((3, 2), (journal.Summary.Total, journal.Summary.Done));
        Assert.Equal(new MirrorStatus(Galvabex.App.Localisation.Strings.Of(Galvabex.App.Localisation.Text.MirrorStopped), false), statuses[^1]);
        Assert.Equal(1, (await mirror.CountsAsync())[MirrorState.Wanted]);

        // With resuming back to false, this fill begins a new journal that holds only the one file
        // still wanted, which is why the summary counts 1.
        resuming = false;
        var report = await mirror.FillAsync();

        Assert.Equal(1, report!.Published);
        Assert.Equal(new DownloadSummary(1, 1, 0, 0, 0), journal.Summary);
        Assert.Equal(3, (await mirror.CountsAsync())[MirrorState.Mirrored]);
    }

    [Fact]
    public async Task AFillOfSeveralPassesIntoAFolderThatHoldsItsFilesCountsEachOnceAsInTheFolder()
    {
        await using var world = new TelegramStandIn();
        // The loop runs i from 0 to PassSize inclusive, which posts PassSize + 1 files, one more
        // than a pass holds, so the fill needs a second pass.
        for (var i = 0; i <= MirrorEngine.PassSize; i++) world.Post("Galvabex", $"{i}.jpg", i, 10);
        await using var signed = await SignedInSync.StartAsync(world);
        // The first controller fills the folder and is disposed before a second controller opens
        // on a separate index.
        using (var first = await MirrorAsync(signed)) await first.FillAsync();
        // A new index on the same folder, as after a reinstall: every file is found in its place.
        using var mirror = await MirrorAsync(signed, Path.Combine(world.Root, "again.db"));
        var journal = JournalOf(mirror, () => false);

        var report = await mirror.FillAsync();

        // The report shows nothing published and one adopted, while the journal below counts all
        // PassSize + 1 files once each as done.
        Assert.Equal((0, 1), (report!.Published, report.Adopted));
        Assert.Equal(new DownloadSummary(MirrorEngine.PassSize + 1, MirrorEngine.PassSize + 1, 0, 0, 0), journal.Summary);
        Assert.All(journal.Rows, row => Assert.Equal(TransferState.Done, row.State));
    }

    [Fact]
    public async Task DeletedFromTheChannelTheLibraryKeepsOnlyWhatTheFolderStillHolds()
    {
        await using var world = new TelegramStandIn();
        string[] sources = [world.Post("Galvabex", "kept.jpg", 2), world.Post("Galvabex", "gone.jpg", 1)];
        await using var signed = await SignedInSync.StartAsync(world);
        using var mirror = await MirrorAsync(signed);
        await mirror.FillAsync();
        // Sorting by message id fixes the order; ids[1] is the file whose folder copy is removed
        // by hand.
        var ids = (await signed.Library.Media.LinkedMessagesAsync()).OrderBy(link => link.MessageId).Select(link => link.Id).ToArray();
        // Removed from the folder first, as the window does for "everywhere": its file had already gone by hand.
        File.Delete((await mirror.FileOfAsync(ids[1]))!);
        Assert.Equal(new FolderRemoval(1, 1, 0), await mirror.RemoveFromFolderAsync([ids[1]]));

        var report = await DeleteFromChannelAsync(signed, mirror, ids);

        Assert.True(report.Complete);
        Assert.Equal(ids, report.Deleted);
        // The channel delete removes both source files from the TelegramStandIn folder.
        Assert.All(sources, source => Assert.False(File.Exists(source)));
        Assert.Equal(2, await signed.Library.Deletions.CountAsync());
        // The row that still has a folder copy is kept and marked CloudGone, and the row without
        // one is dropped.
        Assert.True((await signed.Library.Media.FindByIdAsync(ids[0]))!.CloudGone);
        Assert.Null(await signed.Library.Media.FindByIdAsync(ids[1]));
        Assert.NotNull(await mirror.FileOfAsync(ids[0]));
        // A later fill has nothing left to publish.
        Assert.Equal(0, (await mirror.FillAsync())!.Published);
    }

    [Fact]
    public async Task AWantedFileDeletedFromTheChannelBeforeItCameIsNoLongerToGo()
    {
        await using var world = new TelegramStandIn();
        world.Post("Galvabex", "copied.jpg", 2);
        world.Post("Galvabex", "waiting.jpg", 1);
        await using var signed = await SignedInSync.StartAsync(world);
        using var mirror = await MirrorAsync(signed);
        using var halt = new CancellationTokenSource();
        mirror.Transferred += (_, step) =>
        {
            // Cancelling on the first Done stops the fill after one file, so the other file stays
            // Wanted.
            if (step.State == TransferState.Done) halt.Cancel();
        };
        Assert.Null(await mirror.FillAsync(halt.Token));
        var ids = (await signed.Library.Media.LinkedMessagesAsync()).Select(link => link.Id).ToArray();
        // The only id still in the Wanted state is the file that never arrived.
        var waiting = (await mirror.StatesAsync(ids)).Single(state => state.Value == MirrorState.Wanted).Key;

        await DeleteFromChannelAsync(signed, mirror, [waiting]);
        var report = await mirror.FillAsync();

        // Once deleted from the channel, the waiting file is neither left in the fill nor counted
        // as wanted.
        Assert.Equal((0, 0), (report!.Remaining, (await mirror.CountsAsync())[MirrorState.Wanted]));
    }

    /// <summary>Deleted from the channel, then the library rows settled as the window settles them.</summary>
    private static async Task<Galvabex.Telegram.ChannelDeleteReport?> DeleteFromChannelAsync(SignedInSync signed, MirrorController mirror, IReadOnlyList<string> ids)
    {
        // Ids come from the library's linked messages, and the returned report is trusted to be
        // non-null on the next line.
        var report = await signed.Sync.DeleteFromChannelAsync(ids);
        // DeletedRows.Split uses each deleted id's mirror state to divide the ids into Unlink,
        // whose rows are marked cloud-gone, and Drop, whose rows are deleted.
        var fate = Galvabex.App.Gallery.DeletedRows.Split(report!.Deleted, await mirror.StatesAsync(report.Deleted));
        await signed.Library.Media.MarkCloudGoneAsync(fate.Unlink);
        await signed.Library.Media.DeleteAsync(fate.Drop);
        return report;
    }

    private static async Task<MirrorController> MirrorAsync(SignedInSync signed, string? index = null)
    {
        // This takes the account id with .Value, so the sync must already be signed in.
        var paths = AccountStorage.For(signed.World.Root, signed.Sync.AccountId!.Value);
        // The channel is passed as a function, so the controller reads Sync.Channel each time it
        // calls it rather than a value fixed here.
        var mirror = new MirrorController(signed.Library, index ?? paths.MirrorIndex, () => signed.Sync.Channel);
        // The mirror folder is Pictures under the TelegramStandIn root.
        await mirror.UseAsync(Path.Combine(signed.World.Root, "Pictures"));
        return mirror;
    }

    /// <summary>The downloads journal, fed by the controller as the window feeds it.</summary>
    private static DownloadJournal JournalOf(MirrorController mirror, Func<bool> resuming)
    {
        var journal = new DownloadJournal();
        mirror.PassBeginning += (_, pass) =>
        {
            // On a fill's first pass, unless resuming, the journal begins afresh with that pass's
            // wanted count; every later pass, and a resumed first pass, continues it instead.
            if (pass.First && !resuming()) journal.Begin(pass.Wanted);
            else journal.Continue(pass.Wanted);
        };
        mirror.Transferred += (_, step) => journal.Note(step);
        mirror.Progressed += (_, bytes) => journal.Progress(bytes.Id, bytes.Downloaded);
        mirror.StatusChanged += (_, status) =>
        {
            // Any status with Working false finishes the journal.
            if (!status.Working) journal.Finish();
        };
        return journal;
    }
}
