/*
 * Runs MirrorEngine passes over a World made of a catalogue database, a mirror index, a folder
 * read as a channel and an empty mirror root. PostAsync adds a catalogue row with the id
 * name_createdAt and, if asked, puts its bytes at messageId.bin. A pass fetches wanted bytes
 * through the reader, places them at the layout's path, records them in the index and returns
 * counts. Each pass is a new engine, so later passes know only the index, the catalogue and the
 * disk, which they compare to follow moves, decline removals or hold back under the brake or
 * without enough free space.
 */
using Galvabex.Data;
using Galvabex.Data.Model;
using Galvabex.Mirror;
using Galvabex.Tests.Data;

namespace Galvabex.Tests.Mirror;

public sealed class MirrorEngineTests
{
    /// <summary>
    /// One hour before the tests start, well past the settling window, for entries marked present
    /// or wanted.
    /// </summary>
    private static readonly long LongAgo = DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeMilliseconds();

    /// <summary>A channel whose message n is the file n.bin of a folder.</summary>
    private sealed class FolderChannel(string folder) : IChannelReader
    {
        /// <summary>
        /// Every id asked for is recorded, including ones without a file, so tests can count and
        /// order fetches.
        /// </summary>
        public List<long> Fetched { get; } = [];
        public List<int> Released { get; } = [];

        public Task<ChannelDownload?> FetchAsync(long messageId, IProgress<long>? progress = null, CancellationToken cancellationToken = default)
        {
            Fetched.Add(messageId);
            var path = Path.Combine(folder, messageId + ".bin");
            // A missing file reads as a message with nothing to download, which a pass counts as
            // skipped.
            if (!File.Exists(path)) return Task.FromResult<ChannelDownload?>(null);
            var length = new FileInfo(path).Length;
            progress?.Report(length);
            // The message id doubles as the file id passed to ReleaseAsync, so Released lists
            // message ids.
            return Task.FromResult<ChannelDownload?>(new ChannelDownload((int)messageId, path, length));
        }

        public Task ReleaseAsync(int fileId, CancellationToken cancellationToken = default)
        {
            Released.Add(fileId);
            return Task.CompletedTask;
        }
    }

    private sealed class Log : ITransferLog
    {
        public List<TransferStep> Steps { get; } = [];
        public List<int> Begun { get; } = [];
        public List<(string Id, long Bytes)> Beats { get; } = [];

        public void Note(TransferStep step) => Steps.Add(step);
        public void Beginning(int wanted) => Begun.Add(wanted);
        public void Progress(string id, long downloaded) => Beats.Add((id, downloaded));
    }

    /// <summary>A catalogue, a mirror index, a channel folder and an empty mirror folder.</summary>
    private sealed class World : IDisposable
    {
        private readonly TempFolder _temp = new();

        public string Root => _temp.File("mirror");
        public string Channel => _temp.File("channel");
        public GalvabexDatabase Catalogue { get; private set; } = null!;
        public MirrorDatabase Index { get; private set; } = null!;
        public FolderChannel Reader { get; private set; } = null!;

        /// <summary>
        /// The folders exist before the databases open; the properties stay null! until they are
        /// assigned here.
        /// </summary>
        public static async Task<World> OpenAsync()
        {
            var world = new World();
            Directory.CreateDirectory(world.Root);
            Directory.CreateDirectory(world.Channel);
            world.Catalogue = await GalvabexDatabase.OpenAsync(world._temp.File("galvabex.db"));
            world.Index = await MirrorDatabase.OpenAsync(world._temp.File("mirror.db"));
            world.Reader = new FolderChannel(world.Channel);
            return world;
        }

        /// <summary>A catalogue row for message <paramref name="messageId"/>, and its bytes on the channel.</summary>
        public async Task<byte[]> PostAsync(string name, long messageId, string? captionDate, long createdAt, int length, bool onChannel = true)
        {
            // Random bytes make the read-back comparison show that the right file landed at the
            // right path.
            var bytes = new byte[length];
            Random.Shared.NextBytes(bytes);
            if (onChannel) await File.WriteAllBytesAsync(Path.Combine(Channel, messageId + ".bin"), bytes);
            // The id becomes name_createdAt, for example "a.jpg_1700000000000", and FileName is
            // set to the bare name that the layout uses.
            await Catalogue.Media.ApplyCloudBatchAsync([], [MediaRepositoryTests.Row(name + "_" + createdAt, createdAt, messageId, size: length)
                with { FileName = name, CaptionDate = captionDate }]);
            return bytes;
        }

        public Task<MirrorPassReport> PassAsync(ITransferLog? log = null)
            => new MirrorEngine(Root, Index, Catalogue.Media, Reader).RunAsync(log);

        public string At(params string[] parts) => Path.Combine([Root, .. parts]);

        public void Dispose()
        {
            // The databases are closed before the temp folder is deleted; the ?. covers a World
            // whose OpenAsync did not finish.
            Index?.Dispose();
            Catalogue?.Dispose();
            _temp.Dispose();
        }
    }

    [Fact]
    public async Task APassPublishesTheCatalogueWhereTheLayoutSaysAndASecondPassAddsNothing()
    {
        using var world = await World.OpenAsync();
        // The caption date 2024-05-01 places a in 2024-05; b has no caption date, so its folder,
        // 2023-01, comes from CreatedAt.
        var a = await world.PostAsync("a.jpg", 1, "2024-05-01", 1_700_000_000_000, 10_000);
        var b = await world.PostAsync("b.mp4", 2, null, 1_673_740_800_000, 300);
        // No bytes are on the channel, so the fetch returns null and the pass reports one skipped.
        await world.PostAsync("gone.jpg", 3, "2024-05-02", 1_700_000_000_001, 10, onChannel: false);
        var log = new Log();

        var first = await world.PassAsync(log);

        Assert.Equal((2, 0, 1, 0, 0), (first.Published, first.Adopted, first.Skipped, first.Failed, first.Remaining));
        Assert.Equal(FreeSpaceVerdict.Enough, first.FreeSpace);
        Assert.Equal(a, await File.ReadAllBytesAsync(world.At("2024-05", "a.jpg")));
        Assert.Equal(b, await File.ReadAllBytesAsync(world.At("2023-01", "b.mp4")));
        // Downloads pass through .galvabex/incoming, which is empty again after the pass.
        Assert.Empty(Directory.EnumerateFileSystemEntries(world.At(".galvabex", "incoming")));
        // Only 1 and 2 are released; the failed fetch of 3 gave nothing to release.
        Assert.Equal([1, 2], world.Reader.Released);
        // Beginning is called once, with all three wanted rows.
        Assert.Equal([3], log.Begun);
        Assert.Equal([TransferState.Downloading, TransferState.Done],
            log.Steps.Where(step => step.Id == "a.jpg_1700000000000").Select(step => step.State));
        Assert.Equal("gone.jpg_1700000000001", log.Steps.Single(step => step.State == TransferState.Skipped).Id);
        // FolderChannel reports the whole length in one beat, so 10000 appears for a.
        Assert.Contains(("a.jpg_1700000000000", 10_000L), log.Beats);
        var placed = (await world.Index.Entries.FindByIdAsync("a.jpg_1700000000000"))!;
        Assert.Equal((MirrorState.Mirrored, Path.Combine("2024-05", "a.jpg"), 10_000L), (placed.State, placed.RelativePath, placed.Size));

        var second = await world.PassAsync();

        // Both files are found where the index says, so nothing is published again.
        Assert.Equal((0, 0, 2, 0), (second.Published, second.Adopted, second.Found, second.MovesFollowed));
        // The first pass fetches newest first: 3 (…001), 1 (…000), then 2 (2023). The second pass
        // fetches only 3 again, as it is still not mirrored.
        Assert.Equal([3, 1, 2, 3], world.Reader.Fetched);
    }

    [Fact]
    public async Task AFileMovedByHandIsFollowedAndOneRemovedByHandIsDeclined()
    {
        using var world = await World.OpenAsync();
        await world.PostAsync("a.jpg", 1, "2024-05-01", 1_700_000_000_000, 20_000);
        await world.PostAsync("b.jpg", 2, "2024-05-01", 1_700_000_000_001, 500);
        // Wanted long enough ago to be past the settling window.
        await world.Index.Entries.UpsertAsync(
        [
            new MirrorEntry { Id = "a.jpg_1700000000000", State = MirrorState.Wanted, FirstWantedMillis = LongAgo },
            new MirrorEntry { Id = "b.jpg_1700000000001", State = MirrorState.Wanted, FirstWantedMillis = LongAgo },
        ]);
        // Both rows are already Wanted past settling, so this pass publishes them at 2024-05/.
        await world.PassAsync();
        // The next pass's snapshot must fall after the moment this one saw the files present.
        await Task.Delay(20);
        // a is moved to kept/renamed.jpg and b is deleted, both by hand between passes.
        Directory.CreateDirectory(world.At("kept"));
        File.Move(world.At("2024-05", "a.jpg"), world.At("kept", "renamed.jpg"));
        File.Delete(world.At("2024-05", "b.jpg"));

        var report = await world.PassAsync();

        Assert.Equal((1, 1, 0), (report.MovesFollowed, report.Declined, report.Published));
        var a = (await world.Index.Entries.FindByIdAsync("a.jpg_1700000000000"))!;
        Assert.Equal((MirrorState.Mirrored, Path.Combine("kept", "renamed.jpg")), (a.State, a.RelativePath));
        Assert.Equal(MirrorState.Declined, (await world.Index.Entries.FindByIdAsync("b.jpg_1700000000001"))!.State);
        // Only the two first-pass fetches happened: a is followed rather than fetched again, and b
        // is declined.
        Assert.Equal(2, world.Reader.Fetched.Count);
        // A declined file is not published again.
        Assert.False(File.Exists(world.At("2024-05", "b.jpg")));
    }

    [Fact]
    public async Task TooManyMissingFilesTripTheBrakeAndNothingIsDeclined()
    {
        using var world = await World.OpenAsync();
        // One more than BrakeFloor Mirrored entries whose files were never on disk.
        var missing = Enumerable.Range(0, MirrorScan.BrakeFloor + 1).Select(i => new MirrorEntry
        {
            Id = "m" + i, State = MirrorState.Mirrored, RelativePath = Path.Combine("2024-05", $"m{i}.jpg"), Size = 1,
            FirstWantedMillis = LongAgo, LastPresentMillis = LongAgo,
        }).ToList();
        await world.Index.Entries.UpsertAsync(missing);

        var report = await world.PassAsync();

        Assert.True(report.DeclineBrakeTripped);
        // All of them would be declined, but the brake holds every one back, and none is declined.
        Assert.Equal((MirrorScan.BrakeFloor + 1, 0), (report.WouldDecline, report.Declined));
        Assert.Equal(missing.Select(entry => entry.Id).Order(), report.HeldBack.Order());
        Assert.Equal(MirrorScan.BrakeFloor + 1, (await world.Index.Entries.CountByStateAsync())[MirrorState.Mirrored]);
    }

    [Fact]
    public async Task WithoutRoomForTheWantedBytesNothingIsFetched()
    {
        using var world = await World.OpenAsync();
        await world.PostAsync("a.jpg", 1, "2024-05-01", 1_700_000_000_000, 10);
        // Enriching a with a size of 2^60 bytes makes the wanted bytes exceed the free space.
        await world.Catalogue.Media.ApplyCloudBatchAsync(
            [new CloudFields { Id = "a.jpg_1700000000000", MessageId = 1, MessageKind = MessageKind.Photo, Size = 1L << 60 }], []);

        var report = await world.PassAsync();

        Assert.Equal(FreeSpaceVerdict.Insufficient, report.FreeSpace);
        Assert.Equal((0, 1), (report.Published, report.Remaining));
        // The free-space check comes before any fetch, so the reader is never called and a stays
        // remaining.
        Assert.Empty(world.Reader.Fetched);
    }
}
