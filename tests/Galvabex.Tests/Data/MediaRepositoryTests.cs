/*
 * Tests the catalogue's media, deletion and settings repositories, each test on a new database
 * file in its own TempFolder, so no state is shared between tests. ApplyCloudBatchAsync takes two
 * lists: the first enriches rows that already exist, matched by id, and the second inserts new
 * rows. Later reads check that rows come back in feed order, newest CreatedAtMillis first, and
 * check which columns an enrichment keeps or replaces.
 */
using Galvabex.Data;
using Galvabex.Data.Model;
using Galvabex.Protocol;

namespace Galvabex.Tests.Data;

public sealed class MediaRepositoryTests
{
    /// <summary>A catalogue row as the channel reader records one; other tests build theirs here too.</summary>
    internal static MediaRow Row(string id, long createdAt, long messageId, MessageKind kind = MessageKind.Photo, long? size = null) => new()
    {
        Id = id, FileName = id + ".bin", CreatedAtMillis = createdAt, Type = kind == MessageKind.Document ? nameof(MediaType.Unknown) : kind.ToString(),
        MessageId = messageId, MessageKind = kind, Size = size, RemoteFileId = messageId * 10,
    };

    [Fact]
    public async Task ABatchOfRowsIsRecordedAndReadBackInFeedOrder()
    {
        using var temp = new TempFolder();
        using var db = await GalvabexDatabase.OpenAsync(temp.File("galvabex.db"));
        // `full` fills every optional column, so the window read below can compare the whole
        // record after a round trip through the database.
        var full = Row("b", 2_000, 2, MessageKind.Video, 2_048) with
        {
            CaptionDate = "2024-05-01", MimeType = "video/mp4", Width = 1920, Height = 1080,
            DurationSeconds = 12, MiniThumb = [1, 2, 3], PreviewPath = "p/b.jpg",
        };

        // The empty first list means nothing is enriched and all four rows are inserts; c and b
        // share CreatedAt 2000.
        await db.Media.ApplyCloudBatchAsync([], [Row("a", 1_000, 1, size: 10), full, Row("c", 2_000, 3, MessageKind.Document, 30), Row("d", 500, 4)]);

        Assert.Equal(4, await db.Media.CountAsync());
        var spine = await db.Media.LoadSpineAsync();
        // The spine is newest first: c and b at 2000, then a at 1000 and d at 500, with the tie
        // putting c ahead of b.
        Assert.Equal(["c", "b", "a", "d"], spine.Id);
        Assert.Equal([2_000L, 2_000, 1_000, 500], spine.CreatedAt);
        // The window skips one row in spine order and takes two, which gives b and a.
        var window = await db.Media.FetchWindowAsync(1, 2);
        Assert.Equal(["b", "a"], window.Select(r => r.Id));
        // RowId is assigned by the store, so it is copied from the row read back. MiniThumb is an
        // array, which record equality compares by reference, so it is swapped in here and
        // compared by content on the next line.
        Assert.Equal(full with { RowId = window[0].RowId }, window[0] with { MiniThumb = full.MiniThumb });
        Assert.Equal(full.MiniThumb, window[0].MiniThumb);
        // The position is the zero-based spine index (c 0, b 1, a 2), and an unknown id gives
        // null.
        Assert.Equal(2, await db.Media.PositionOfAsync("a"));
        Assert.Equal(0, await db.Media.PositionOfAsync("c"));
        Assert.Null(await db.Media.PositionOfAsync("zz"));
        // No order is asserted for sizes, so they are sorted by id; d was recorded without a size
        // and reads back null.
        var sizes = (await db.Media.SizesAsync()).OrderBy(s => s.Id).ToList();
        Assert.Equal(new MediaSize("a", "Photo", 10, false), sizes[0]);
        Assert.Equal(new MediaSize("d", "Photo", null, false), sizes[3]);
        Assert.Null(await db.Media.FindByIdAsync("zz"));
    }

    [Fact]
    public async Task TheNextRoundEnrichesRowsAndMarksTheVanishedCloudGone()
    {
        using var temp = new TempFolder();
        using var db = await GalvabexDatabase.OpenAsync(temp.File("galvabex.db"));
        await db.Media.ApplyCloudBatchAsync([], [Row("a", 1_000, 1, size: 10), Row("b", 2_000, 2), Row("c", 3_000, 3)]);

        // a is enriched: MessageId becomes 11, MimeType and CaptionDate are set, Size 10 and
        // CreatedAt 1000 stay, and RemoteFileId reads back null because the CloudFields left it
        // unset. The inserted a (9999, message 99) loses to the existing row and only e is added,
        // so the count of updated rows is 1.
        var updated = await db.Media.ApplyCloudBatchAsync(
            [new CloudFields { Id = "a", MessageId = 11, MessageKind = MessageKind.Photo, MimeType = "image/png", CaptionDate = "2020-01-01" }],
            [Row("a", 9_999, 99), Row("e", 4_000, 5)]);
        // Only ids in the catalogue count, so "nope" adds nothing; b also loses its RemoteFileId.
        var gone = await db.Media.MarkCloudGoneAsync(["b", "nope"]);
        await db.Media.SetPreviewPathsAsync([new("c", "c.jpg")]);

        Assert.Equal(1, updated);
        Assert.Equal(1, gone);
        var a = (await db.Media.FindByIdAsync("a"))!;
        Assert.Equal((11L, 10L, "image/png", "2020-01-01", 1_000L, (long?)null), (a.MessageId, a.Size, a.MimeType, a.CaptionDate, a.CreatedAtMillis, a.RemoteFileId));
        var b = (await db.Media.FindByIdAsync("b"))!;
        Assert.True(b.CloudGone);
        Assert.Null(b.RemoteFileId);
        Assert.True((await db.Media.SizesAsync()).Single(s => s.Id == "b").CloudGone);
        Assert.Equal("c.jpg", (await db.Media.FindByIdAsync("c"))!.PreviewPath);
        // b, which is marked gone, is left out of the linked messages.
        Assert.Equal(["a", "c", "e"], (await db.Media.LinkedMessagesAsync()).Select(l => l.Id).Order());
        // Mirror candidates also leave out b and follow spine order: e 4000, c 3000, a 1000.
        Assert.Equal(["e", "c", "a"], (await db.Media.MirrorCandidatesAsync()).Select(m => m.Id));
        // Lookup is by message id: message 2 belongs to the gone b, so only c's link comes back.
        Assert.Equal([new ChannelLink("c", 3)], await db.Media.LinksForMessagesAsync([2, 3]));
        Assert.Equal([new ChannelLink("a", 11)], await db.Media.LinksForIdsAsync(["a", "b"]));

        // The worker sees b again: the flag clears.
        await db.Media.ApplyCloudBatchAsync([new CloudFields { Id = "b", MessageId = 2, MessageKind = MessageKind.Photo, RemoteFileId = 20 }], []);
        Assert.False((await db.Media.FindByIdAsync("b"))!.CloudGone);
        // The count is of rows removed; zz does not exist, so 2.
        Assert.Equal(2, await db.Media.DeleteAsync(["a", "b", "zz"]));
        Assert.Equal(["e", "c"], (await db.Media.LoadSpineAsync()).Id);
    }

    [Fact]
    public async Task TheDeletionJournalKeepsThirtyDays()
    {
        using var temp = new TempFolder();
        using var db = await GalvabexDatabase.OpenAsync(temp.File("galvabex.db"));
        // One day in milliseconds; RecordAsync's second argument is the current time, in the same
        // unit.
        var day = (long)TimeSpan.FromDays(1).TotalMilliseconds;

        Assert.Equal(2, await db.Deletions.RecordAsync([new("a", 1), new("b", 2)], 0));
        // Recording b again still counts 1 and moves its time to day 10. At day 31, a (day 0) is
        // over thirty days old and is pruned, while b at 21 days stays.
        Assert.Equal(1, await db.Deletions.RecordAsync([new("b", 2)], 10 * day));
        Assert.Equal(1, await db.Deletions.RecordAsync([new("c", 3)], 31 * day));

        Assert.Equal(["b", "c"], (await db.Deletions.AllAsync()).Select(l => l.Id).Order());
        Assert.Equal(2, await db.Deletions.CountAsync());
    }

    [Fact]
    public async Task SettingsAreWrittenReadAndRemovedSinglyAndInBatches()
    {
        using var temp = new TempFolder();
        using var db = await GalvabexDatabase.OpenAsync(temp.File("galvabex.db"));
        var settings = db.Settings;

        await settings.SetAsync("a", "1");
        // A second set on the same key overwrites the first.
        await settings.SetAsync("a", "one");
        await settings.SetManyAsync([new("b", "two"), new("c", "three")]);
        await settings.SetManyInt64Async([new("n", -1234)]);

        Assert.Equal("one", await settings.GetAsync("a"));
        Assert.Equal(-1234, await settings.GetInt64Async("n"));
        // "one" is not a number, so the Int64 read gives null rather than throwing.
        Assert.Null(await settings.GetInt64Async("a"));
        // Keys that are missing are left out of the dictionary, not mapped to null.
        var many = await settings.GetManyAsync(["a", "c", "missing"]);
        Assert.Equal(new Dictionary<string, string> { ["a"] = "one", ["c"] = "three" }, many);

        await settings.RemoveAsync("a");
        // Int64 values live in the same store, so "n" is removed by key like any other setting.
        await settings.RemoveManyAsync(["b", "n"]);
        Assert.Equal(["c"], (await settings.GetManyAsync(["a", "b", "c", "n"])).Keys);
        // The null value fails the batch, and d from earlier in the same batch is not kept.
        await Assert.ThrowsAsync<ArgumentNullException>(() => settings.SetManyAsync([new("d", "4"), new("e", null!)]));
        Assert.Null(await settings.GetAsync("d"));
    }
}
