/*
 * Runs ChannelTests in the TelegramStandIn world, where each channel is a sub-folder of posted
 * files. They check finding the storage channel among other chats, reading it into the catalogue
 * twice, and downloading one file's bytes. Tests run one at a time, because the world is named by
 * one environment variable for the whole process.
 */
using Galvabex.Data;
using Galvabex.Telegram;
using static Galvabex.Tests.Telegram.TelegramStandIn;

namespace Galvabex.Tests.Telegram;

[Collection("TelegramStandIn")]
public sealed class ChannelTests
{
    [Fact]
    public async Task FindsTheStorageChannelAmongOtherChats()
    {
        // The extra account line adds a News chat, which the finder must examine and pass over.
        await using var world = new TelegramStandIn("others=News");
        world.Post("News", "headline.jpg", 5);
        world.Post("News", "report.pdf", 4);
        world.Post("Galvabex", "beach.jpg", 3);
        world.Post("Galvabex", "notes.pdf", 2);
        var auth = await world.SignInAsync();
        var finder = new StorageChannelFinder(auth.Client);

        var found = await finder.FindAsync();

        var channel = Assert.Single(found);
        // Both Galvabex posts are sampled and recognised; News gives no match, though both chats
        // are examined.
        Assert.Equal(("Galvabex", 2, 2, true), (channel.Title, channel.Sampled, channel.Recognised, channel.IsUnmistakable));
        Assert.Equal(2, finder.Examined.Count);
    }

    [Fact]
    public async Task ReadsTheChannelIntoTheCatalogueAndASecondReadAddsNothing()
    {
        await using var world = new TelegramStandIn();
        world.Post("Galvabex", "beach.jpg", 3);
        world.Post("Galvabex", "dive.mp4", 2);
        world.Post("Galvabex", "notes.pdf", 1);
        var auth = await world.SignInAsync();
        // The database sits in the world's root, so it goes away with the world.
        using var db = await GalvabexDatabase.OpenAsync(Path.Combine(world.Root, "galvabex.db"));
        var reader = new ChannelReader(auth.Client, db.Media, db.Settings, db.Deletions);
        var chat = await ChannelAsync(auth.Client);

        var first = await reader.ReadAsync(chat);
        var second = await reader.ReadAsync(chat);

        // The read walks to the end and adds all three files, including the pdf.
        Assert.Equal((WalkOutcome.Exhausted, 3, 3), (first.Outcome, first.FilesSeen, first.Added));
        // The second read sees no new files, so nothing is added or linked.
        Assert.Equal((0, 0, 0), (second.FilesSeen, second.Added, second.Linked));
        Assert.Equal(3, await db.Media.CountAsync());
    }

    [Fact]
    public async Task DownloadsAFileWithItsBytes()
    {
        await using var world = new TelegramStandIn();
        var source = world.Post("Galvabex", "dive.mp4", size: 600_000);
        var auth = await world.SignInAsync();
        var chat = await ChannelAsync(auth.Client);
        // A ChannelWalk supplies the message id of the only posted file.
        var message = (await new ChannelWalk(auth.Client).ReadAsync(chat)).Files.Single().MessageId;
        var channel = new TelegramChannelReader(auth.Client, chat);

        var download = await channel.FetchAsync(message);

        Assert.NotNull(download);
        Assert.StartsWith(world.Options.FilesDirectory, download.Path);
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(download.Path));
        // An id with no file behind it gives null.
        Assert.Null(await channel.FetchAsync(message + 1));
    }
}
