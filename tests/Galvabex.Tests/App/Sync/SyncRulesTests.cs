using Galvabex.App.Sync;
using Galvabex.Data;
using Galvabex.Tests.Data;

namespace Galvabex.Tests.App.Sync;

public sealed class SyncRulesTests
{
    [Fact]
    public void AutoSyncStartsWaitsOrDoesNothing()
    {
        Assert.Equal(AutoSyncStep.Start, AutoSync.Decide(on: true, folder: true, channel: true, running: false, paused: false));
        Assert.Equal(AutoSyncStep.Later, AutoSync.Decide(on: true, folder: true, channel: true, running: true, paused: false));
        // A pause outranks the switch: no run now and none owed.
        Assert.Equal(AutoSyncStep.Nothing, AutoSync.Decide(on: true, folder: true, channel: true, running: true, paused: true));
        Assert.Equal(AutoSyncStep.Nothing, AutoSync.Decide(on: true, folder: false, channel: true, running: false, paused: false));
    }

    [Fact]
    public async Task ALegacyLibraryGoesToTheFirstAccountAndASecondAccountGetsItsOwn()
    {
        using var temp = new TempFolder();
        // A library from before accounts had folders, with a setting in it.
        using (var legacy = await GalvabexDatabase.OpenAsync(AccountStorage.Legacy(temp.Path).Database))
            await legacy.Settings.SetAsync(SyncService.ChannelKey, "-100");

        var moved = await AccountStorage.MigrateAsync(temp.Path, 111);
        Assert.True(AccountStorage.MayOpenAccount(moved));
        Assert.Equal(new LegacyMove("111", false, false, true, true), moved);
        Assert.Equal(AccountStorage.For(temp.Path, 111).Database, AccountStorage.ExistingLibraryFor(temp.Path, 111));

        // The second account moves nothing and opens a library of its own, not the first one's.
        var second = await AccountStorage.MigrateAsync(temp.Path, 222);
        Assert.Null(second);
        Assert.True(AccountStorage.MayOpenAccount(second));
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

        Assert.True(status.State == UpdateState.NotInstalled, status.Reason);
        Assert.Null(status.Offer);
    }
}
