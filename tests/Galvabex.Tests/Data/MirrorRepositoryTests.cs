/*
 * Moves mirror index entries through Wanted, Mirrored, Declined and back to Wanted on a new
 * MirrorDatabase. Each step checks what the call counts and which columns it keeps or clears. An
 * upsert or a publication never revives a Declined entry; only the two user-request calls move
 * entries back to Wanted.
 */
using Galvabex.Data;
using Galvabex.Data.Model;

namespace Galvabex.Tests.Data;

public sealed class MirrorRepositoryTests
{
    /// <summary>
    /// Every entry built here starts with FirstWantedMillis 100, which the later assertions expect
    /// to survive a publication.
    /// </summary>
    private static MirrorEntry Wanted(string id, string path) => new() { Id = id, State = MirrorState.Wanted, RelativePath = path, FirstWantedMillis = 100 };

    [Fact]
    public async Task PlacementsGoFromWantedToMirroredToDeclinedAndBackToWanted()
    {
        using var temp = new TempFolder();
        using var db = await MirrorDatabase.OpenAsync(temp.File("mirror.db"));
        var entries = db.Entries;

        Assert.Equal(3, await entries.UpsertAsync([Wanted("a", "2024/05/a.jpg"), Wanted("b", "2024/05/b.jpg"), Wanted("c", "2024/06/c.jpg")]));
        // The last argument is the publication time and becomes LastPresentMillis (200); a also
        // stores an NtfsFileId and HeadTail bytes.
        Assert.Equal(2, await entries.MarkMirroredAsync([new("a", "2024/05/a.jpg", 10, "fid-a", [1, 2]), new("b", "2024/05/b.jpg", 20)], 200));
        // Declining at 300 clears b's path and size, as checked below.
        Assert.Equal(1, await entries.MarkDeclinedAsync(["b"], 300));

        // Declined is final for the engine: neither an upsert nor a publication brings it back.
        Assert.Equal(0, await entries.UpsertAsync([Wanted("b", "again/b.jpg")]));
        Assert.Equal(0, await entries.MarkMirroredAsync([new("b", "again/b.jpg", 20)], 400));
        var a = (await entries.FindByIdAsync("a"))!;
        Assert.Equal((MirrorState.Mirrored, "2024/05/a.jpg", 10L, "fid-a", 100L, 200L), (a.State, a.RelativePath, a.Size, a.NtfsFileId, a.FirstWantedMillis, a.LastPresentMillis));
        Assert.Equal([1, 2], a.HeadTail);
        var b = (await entries.FindByIdAsync("b"))!;
        Assert.Equal((MirrorState.Declined, null, null, 300L), (b.State, b.RelativePath, b.Size, b.DeclinedAtMillis));
        var counts = await entries.CountByStateAsync();
        Assert.Equal((1, 1, 1), (counts[MirrorState.Wanted], counts[MirrorState.Mirrored], counts[MirrorState.Declined]));

        // Only the user's say-so wants them again.
        Assert.Equal(1, await entries.RewantAtUserRequestAsync(["a", "b", "c"], 500));
        // Undeclining acts only on the Declined b.
        Assert.Equal(1, await entries.UndeclineAtUserRequestAsync(["a", "b", "c"], 600));
        var placements = (await entries.AllPlacementsAsync()).OrderBy(p => p.Id).ToList();
        Assert.All(placements, p => Assert.Equal(MirrorState.Wanted, p.State));
        // Re-wanted a loses its path but keeps size 10 and carries the request time 500, while
        // untouched c keeps its path and its 100.
        Assert.Equal(new MirrorPlacement("a", MirrorState.Wanted, null!, 10, null, 500, null), placements[0]);
        Assert.Equal(new MirrorPlacement("b", MirrorState.Wanted, null!, null, null, 600, null), placements[1]);
        Assert.Equal(new MirrorPlacement("c", MirrorState.Wanted, "2024/06/c.jpg", null, null, 100, null), placements[2]);
        Assert.Equal(0, (await entries.CountByStateAsync())[MirrorState.Declined]);
    }
}
