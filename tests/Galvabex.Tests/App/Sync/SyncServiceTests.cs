/*
 * Exercises SyncService through SignedInSync on TelegramStandIn. The tests cover the first read of
 * the storage channel into the account's own library and watching the channel for arrivals and
 * removals. They also cover recovering from a remembered channel id that no longer matches,
 * filling and clearing the viewing cache, deleting a doubled id, and signing out and back in as
 * another account. Waits for background work go through EventuallyAsync, which polls a condition
 * such as the count of library changes.
 */
using Galvabex.App.Sync;
using Galvabex.Telegram;
using Galvabex.Tests.Telegram;
using static Galvabex.Tests.Telegram.TelegramStandIn;

namespace Galvabex.Tests.App.Sync;

[Collection("TelegramStandIn")]
public sealed class SyncServiceTests
{
    [Fact]
    public async Task OnceSignedInItReadsTheStorageChannelIntoTheAccountsLibraryAndWatchesIt()
    {
        await using var world = new TelegramStandIn();
        world.Post("Galvabex", "beach.jpg", 3);
        // The source path is kept so that deleting the file later removes the post from the
        // channel.
        var leaving = world.Post("Galvabex", "dive.mp4", 2);
        await using var signed = await SignedInSync.StartAsync(world);
        var sync = signed.Sync;

        Assert.True(sync.SignedIn);
        // The library lives at the account's own database path.
        Assert.Equal(AccountStorage.For(world.Root, sync.AccountId!.Value).Database, AccountStorage.ExistingLibraryFor(world.Root, sync.AccountId));
        // The channel id found on sign-in is saved under ChannelKey.
        Assert.Equal(sync.ChatId, await signed.Library.Settings.GetInt64Async(SyncService.ChannelKey));
        Assert.Equal(2, (await signed.Library.Media.LinkedMessagesAsync()).Count);

        // A file added to the channel arrives, and one removed leaves.
        world.Post("Galvabex", "arriving.jpg");
        // Changes counts LibraryChanged events, and the first came from the initial read, so a
        // count above 1 means the arrival has landed.
        await EventuallyAsync(() => signed.Changes > 1);
        var linked = await signed.Library.Media.LinkedMessagesAsync();
        Assert.Contains(linked, link => link.Id.StartsWith("arriving.jpg_", StringComparison.Ordinal));
        File.Delete(leaving);
        await EventuallyAsync(() => signed.Changes > 2);
        linked = await signed.Library.Media.LinkedMessagesAsync();
        Assert.Equal(2, linked.Count);
        Assert.DoesNotContain(linked, link => link.Id.StartsWith("dive.mp4_", StringComparison.Ordinal));
    }

    [Fact]
    public async Task ARememberedChannelThatIsGoneIsForgottenAndTheStorageChannelFoundAgain()
    {
        await using var world = new TelegramStandIn();
        world.Post("Galvabex", "beach.jpg", 2);
        long chat;
        await using (var before = await SignedInSync.StartAsync(world))
        {
            chat = before.Sync.ChatId!.Value;
            // Saving chat + 1 leaves a remembered id that does not match the channel, so the next
            // start has to forget it and find the channel again.
            await before.Library.Settings.SetInt64Async(SyncService.ChannelKey, chat + 1);
        }
        world.Post("Galvabex", "later.jpg", 1);

        await using var after = await SignedInSync.StartAsync(world);

        // The channel is found again and saved over the stale id, and the file posted in between
        // is read in.
        Assert.Equal(chat, after.Sync.ChatId);
        Assert.Equal(chat, await after.Library.Settings.GetInt64Async(SyncService.ChannelKey));
        Assert.Equal(2, (await after.Library.Media.LinkedMessagesAsync()).Count);
    }

    [Fact]
    public async Task AViewedFileFillsTheCacheAndClearingEmptiesIt()
    {
        await using var world = new TelegramStandIn();
        var source = world.Post("Galvabex", "dive.mp4", size: 200_000);
        await using var signed = await SignedInSync.StartAsync(world);
        var message = (await signed.Library.Media.LinkedMessagesAsync()).Single().MessageId;

        await using (var stream = await signed.Sync.OpenStreamAsync(message))
        {
            using var copy = new MemoryStream();
            await stream!.CopyToAsync(copy);
            Assert.Equal(File.ReadAllBytes(source), copy.ToArray());
        }

        // The cache size equals the 200,000 bytes that were streamed.
        Assert.Equal(200_000, await signed.Sync.CacheSizeAsync());
        Assert.True(await signed.Sync.ClearCacheAsync());
        Assert.Equal(0, await signed.Sync.CacheSizeAsync());
    }

    [Fact]
    public async Task AnIdAskedTwiceIsDeletedFromTheChannelAndTheRunIsComplete()
    {
        await using var world = new TelegramStandIn();
        var source = world.Post("Galvabex", "beach.jpg");
        await using var signed = await SignedInSync.StartAsync(world);
        var id = (await signed.Library.Media.LinkedMessagesAsync()).Single().Id;

        // The same id is passed twice.
        var report = await signed.Sync.DeleteFromChannelAsync([id, id]);

        // The run completes with nothing left, and both entries are reported as deleted.
        Assert.Equal((true, 0, 2), (report!.Complete, report.Left, report.Deleted.Count));
        Assert.False(File.Exists(source));
    }

    [Fact]
    public async Task SignedOutAndInAsAnotherAccountItOpensThatAccountsOwnLibrary()
    {
        await using var world = new TelegramStandIn();
        world.Post("Galvabex", "beach.jpg");
        await using var signed = await SignedInSync.StartAsync(world);
        var first = signed.Sync.AccountId;
        // With answering off, the sign-out stops at the phone-number step instead of signing
        // straight back in.
        signed.Answering = false;

        Assert.Null(await signed.Sync.SignOutAsync());

        // The session's end clears the channel, then the account: the wait is for both.
        await EventuallyAsync(() => signed.State is AuthState.WaitPhoneNumber && signed.Sync.ChatId is null && signed.Sync.AccountId is null);
        Assert.False(signed.Sync.SignedIn);
        Assert.Null(signed.Sync.AccountId);

        // A number with no account of its own registers, and finds no storage channel.
        signed.Answering = true;
        // Answering is turned back on first, so the steps after the number are answered.
        await signed.Sync.Auth!.SendPhoneNumberAsync("+44 7700 900456");
        await EventuallyAsync(() => signed.Sync.AwaitingChannelChoice);

        var second = signed.Sync.AccountId!.Value;
        Assert.NotEqual(first, second);
        Assert.Equal(AccountStorage.For(world.Root, second).Database, AccountStorage.ExistingLibraryFor(world.Root, second));
        // The new account's library is empty, while the first library still holds its one row.
        Assert.Equal(0, await signed.Library.Media.CountAsync());
        Assert.Equal(1, await signed.Libraries[0].Media.CountAsync());
    }
}
