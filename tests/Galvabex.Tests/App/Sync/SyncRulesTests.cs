/*
 * Covers rules on the sync side: which step AutoSync.Decide chooses, how DownloadJournal counts a
 * pass continued after a skip, how a legacy library moves into the first account's folder while a
 * second account gets its own, and Velopack update checks for an uninstalled build and for an
 * installed copy reading a local file feed.
 */
using Galvabex.App.Sync;
using Galvabex.Data;
using Galvabex.Mirror;
using Galvabex.Tests.Data;

namespace Galvabex.Tests.App.Sync;

public sealed class SyncRulesTests
{
    [Fact]
    public void AutoSyncStartsWaitsOrDoesNothing()
    {
        // Switched on, with a folder and a channel and nothing running, the sync starts now; the
        // same inputs while a run is going give Later.
        Assert.Equal(AutoSyncStep.Start, AutoSync.Decide(on: true, folder: true, channel: true, running: false, paused: false));
        Assert.Equal(AutoSyncStep.Later, AutoSync.Decide(on: true, folder: true, channel: true, running: true, paused: false));
        // A pause outranks the switch: no run now and none owed.
        Assert.Equal(AutoSyncStep.Nothing, AutoSync.Decide(on: true, folder: true, channel: true, running: true, paused: true));
        // Without a folder nothing happens, even with the switch on.
        Assert.Equal(AutoSyncStep.Nothing, AutoSync.Decide(on: true, folder: false, channel: true, running: false, paused: false));
    }

    [Fact]
    public void APassCarriedOnAfterASkipIsBusyUntilItsWaitingFileSettles()
    {
        var journal = new DownloadJournal();
        journal.Begin(3);
        journal.Note(new TransferStep("a", "a.jpg", 1, TransferState.Done));
        journal.Note(new TransferStep("b", "b.jpg", 1, TransferState.Skipped));
        journal.Note(new TransferStep("c", "c.jpg", 1, TransferState.Downloading));
        journal.Pause();

        // The skipped file has left the channel: only the one halted mid-way is still wanted.
        journal.Continue(1);

        // Traced: a is done and b was skipped and has left, so the total is 2 (a and the halted
        // c), with 1 settled, and the journal stays busy until c settles.
        Assert.Equal((2, 1, true), (journal.Summary.Total, journal.Summary.Settled, journal.Summary.IsBusy));
        journal.Note(new TransferStep("c", "c.jpg", 1, TransferState.Done));
        Assert.Equal((2, false), (journal.Summary.Settled, journal.Summary.IsBusy));
    }

    [Fact]
    public async Task ALegacyLibraryGoesToTheFirstAccountAndASecondAccountGetsItsOwn()
    {
        using var temp = new TempFolder();
        // A library from before accounts had folders, with a setting in it.
        using (var legacy = await GalvabexDatabase.OpenAsync(AccountStorage.Legacy(temp.Path).Database))
            await legacy.Settings.SetAsync(SyncService.ChannelKey, "-100");

        // The first account to migrate takes the legacy library into its own folder.
        var moved = await AccountStorage.MigrateAsync(temp.Path, 111);
        Assert.True(AccountStorage.MayOpenAccount(moved));
        Assert.Equal(new LegacyMove("111", false, false, true, true), moved);
        // The account's existing library is found at its own database path.
        Assert.Equal(AccountStorage.For(temp.Path, 111).Database, AccountStorage.ExistingLibraryFor(temp.Path, 111));

        // The second account moves nothing and opens a library of its own, not the first one's.
        var second = await AccountStorage.MigrateAsync(temp.Path, 222);
        // A second account moves nothing, and MayOpenAccount still accepts that null result.
        Assert.Null(second);
        Assert.True(AccountStorage.MayOpenAccount(second));
        // A change of account id from 111 to 222 requires a switch.
        Assert.True(AccountStorage.MustSwitch(111, 222));
        var paths = AccountStorage.For(temp.Path, 222);
        Assert.Null(AccountStorage.ExistingLibraryFor(temp.Path, 222));
        using (var own = await GalvabexDatabase.OpenAsync(paths.Database))
            Assert.Null(await own.Settings.GetAsync(SyncService.ChannelKey));
        using (var first = await GalvabexDatabase.OpenAsync(AccountStorage.For(temp.Path, 111).Database))
            Assert.Equal("-100", await first.Settings.GetAsync(SyncService.ChannelKey));
    }

    [Fact]
    public async Task AnUpdateCheckFromABuildSaysItIsNotInstalled()
    {
        using var temp = new TempFolder();
        // As Program.Main does first.
        Velopack.VelopackApp.Build().Run();
        var status = await UpdateCheck.LookAsync(temp.Path);

        // The status Reason is passed as the failure message, so a wrong state explains itself.
        Assert.True(status.State == UpdateState.NotInstalled, status.Reason);
        Assert.Null(status.Offer);
    }

    [Fact]
    public async Task AnInstalledCopyReadsAFileFeedFromItsFolder()
    {
        using var temp = new TempFolder();
        var feed = Directory.CreateDirectory(temp.File("releases"));
        // The index of this system's channel offers a newer full package.
        File.WriteAllText(Path.Combine(feed.FullName, $"releases.{(OperatingSystem.IsWindows() ? "win" : "linux")}.json"),
            """{"Assets":[{"PackageId":"Galvabex","Version":"2.0.0","Type":"Full","FileName":"Galvabex-2.0.0-full.nupkg","SHA1":"00","Size":1}]}""");
        // The test locator presents the app as installed at version 1.0.0, with its packages
        // folder inside the temp folder.
        var installed = new Velopack.Locators.TestVelopackLocator("Galvabex", "1.0.0", temp.File("packages"), null);

        // The local feed folder is passed as a file URI.
        var status = await UpdateCheck.LookAsync(new Uri(feed.FullName).AbsoluteUri, installed);

        Assert.True(status.State == UpdateState.Available, status.Reason);
        Assert.Equal("2.0.0", status.Offer!.Version);
    }
}
