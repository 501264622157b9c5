using Galvabex.App.Sync;
using Galvabex.Data;

namespace Galvabex.Tests.App.Sync;

public sealed class SyncRulesTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("galvabex-sync-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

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
        // A library from before accounts had folders, with a setting in it.
        using (var legacy = await GalvabexDatabase.OpenAsync(AccountStorage.Legacy(_root).Database))
            await legacy.Settings.SetAsync(SyncService.ChannelKey, "-100");

        var moved = await AccountStorage.MigrateAsync(_root, 111);
        Assert.True(AccountStorage.MayOpenAccount(moved));
        Assert.Equal(new LegacyMove("111", false, false, true, true), moved);
        Assert.Equal(AccountStorage.For(_root, 111).Database, AccountStorage.ExistingLibraryFor(_root, 111));

        // The second account moves nothing and opens a library of its own, not the first one's.
        var second = await AccountStorage.MigrateAsync(_root, 222);
        Assert.Null(second);
        Assert.True(AccountStorage.MayOpenAccount(second));
        Assert.True(AccountStorage.MustSwitch(111, 222));
        var paths = AccountStorage.For(_root, 222);
        Assert.Null(AccountStorage.ExistingLibraryFor(_root, 222));
        using (var own = await GalvabexDatabase.OpenAsync(paths.Database))
            Assert.Null(await own.Settings.GetAsync(SyncService.ChannelKey));
        using (var first = await GalvabexDatabase.OpenAsync(AccountStorage.For(_root, 111).Database))
            Assert.Equal("-100", await first.Settings.GetAsync(SyncService.ChannelKey));
    }

    [Fact]
    public async Task AnUpdateCheckFromABuildSaysItIsNotInstalled()
    {
        // As Program.Main does first.
        Velopack.VelopackApp.Build().Run();
        var status = await UpdateCheck.LookAsync(_root);

        Assert.True(status.State == UpdateState.NotInstalled, status.Reason);
        Assert.Null(status.Offer);
    }
}
