/*
 * Checks the gallery grid built over a spine of items sorted newest first: DayIndex cuts it into
 * days where the local date changes, GridGeometry lays each day out as a header band with its own
 * rows of tiles, and the same geometry answers hit tests, visible ranges and key moves. The last
 * test opens an account's database through Library and checks that it picks up rows added later.
 */
using Galvabex.App.Gallery;
using Galvabex.App.Sync;
using Galvabex.Data.Model;
using Galvabex.Tests.Data;
using static Galvabex.Tests.Data.MediaRepositoryTests;

namespace Galvabex.Tests.App.Gallery;

public sealed class GridTests
{
    private static readonly DateOnly Newest = new(2026, 3, 14), Middle = new(2026, 3, 13), Oldest = new(2026, 3, 10);

    /// <summary>
    /// Times are built in local time, which is the time the day boundaries are cut by.
    /// </summary>
    private static long At(DateOnly day, int hour) =>
        new DateTimeOffset(day.ToDateTime(new TimeOnly(hour, 0), DateTimeKind.Local)).ToUnixTimeMilliseconds();

    /// <summary>Eleven items newest first: five on the 14th (one of them just after midnight), two on the 13th, four on the 10th.</summary>
    private static MediaSpine Spine()
    {
        long[] created =
        [
            At(Newest, 23), At(Newest, 20), At(Newest, 12), At(Newest, 9), At(Newest, 0),
            At(Middle, 23), At(Middle, 8),
            At(Oldest, 18), At(Oldest, 17), At(Oldest, 16), At(Oldest, 15),
        ];
        // The second array numbers the items 1 to 11 and the third names them m0 to m10.
        return new MediaSpine(created, [.. created.Select((_, i) => (long)i + 1)], [.. created.Select((_, i) => "m" + i)]);
    }

    // 400 wide with 96 tiles, a gap of 2 and an inset of 4: four columns of 96.5, a pitch of 98.5, headers of 40.
    private static GridGeometry Grid() => new(400, 11, 96, 2, 4, DayIndex.Build(Spine()));

    [Fact]
    public void DaysSplitTheSpineWhereTheLocalDateChanges()
    {
        var days = DayIndex.Build(Spine());

        Assert.Equal(3, days.Days);
        Assert.Equal((0, Newest), days.BoundaryAt(0));
        Assert.Equal((5, Middle), days.BoundaryAt(1));
        Assert.Equal((7, Oldest), days.BoundaryAt(2));
        Assert.Equal([5, 2, 4], Enumerable.Range(0, 3).Select(days.CountOn));
        Assert.Equal(0, DayIndex.Build(MediaSpine.Empty).Days);
    }

    [Fact]
    public void EachDayStartsItsOwnRowsUnderItsHeader()
    {
        var grid = Grid();

        Assert.Equal((4, 96.5, 4, 3), (grid.Columns, grid.TileSize, grid.Rows, grid.Sections));
        // The 14th's five items take two rows from 44 (inset 4 plus header 40); the second row
        // ends at 142.5 + 96.5 = 239, and a gap of 2 puts the 13th's section at 241.
        Assert.Equal(new GridGeometry.Section(Middle, 241, 40, 5, 2), grid.SectionAt(1));
        Assert.Equal(new TileRect(4, 142.5, 96.5), grid.RectOf(4));
        Assert.Equal(new TileRect(4, 281, 96.5), grid.RectOf(5));
        // Item 10 is fourth in the 10th's row: x = 4 + 3 × 98.5 = 299.5 and y = 379.5 + 40 =
        // 419.5, and 419.5 + 96.5 plus the inset of 4 gives the content height of 520.
        Assert.Equal(new TileRect(299.5, 419.5, 96.5), grid.RectOf(10));
        Assert.Equal(520, grid.ContentHeight);
        Assert.Equal(6, grid.ItemAt(110, 290));
        Assert.Null(grid.ItemAt(210, 290));  // past the short row of the 13th
        Assert.Null(grid.ItemAt(10, 250));   // the 13th's header band
        Assert.Equal(Middle, grid.DayAt(300));
        Assert.Equal(Newest, grid.DayAt(0));
        Assert.Equal(new ItemRange(4, 7), grid.VisibleRange(250, 100));
        // The band from 150 to 250 crosses the end of the 14th's section and the 13th's header, so
        // it gives sections 0 and 1, with the end exclusive.
        Assert.Equal(new ItemRange(0, 2), grid.VisibleSections(150, 100));
    }

    [Fact]
    public void KeysTravelRowByRowAcrossDays()
    {
        var grid = Grid();

        Assert.Equal(4, grid.Step(GridMove.Down, 3, 1));  // onto the one-item last row of the 14th
        Assert.Equal(5, grid.Step(GridMove.Down, 4, 1));  // into the next day
        Assert.Equal(8, grid.Step(GridMove.Down, 6, 1));
        Assert.Equal(5, grid.Step(GridMove.Up, 7, 1));
        Assert.Equal(5, grid.Step(GridMove.Right, 4, 1));
        Assert.Equal(0, grid.Step(GridMove.Left, 0, 1));
        // A height of 250 holds two whole pitches of 98.5, so a page is two rows, and a page down
        // from item 0 lands on the 13th's row.
        Assert.Equal(2, grid.RowsPerPage(250));
        Assert.Equal(5, grid.Step(GridMove.PageDown, 0, grid.RowsPerPage(250)));
        Assert.Equal(0, grid.Step(GridMove.PageUp, 5, 9));
        Assert.Equal(10, grid.Step(GridMove.Down, 10, 1));
        Assert.Equal((0, 10), (grid.Step(GridMove.First, 6, 1), grid.Step(GridMove.Last, 6, 1)));
        Assert.Equal(-1, new GridGeometry(400, 0).Step(GridMove.Down, 0, 1));
    }

    [Fact]
    public async Task ALibraryOpensOnAnAccountsDatabaseAndPicksUpWhatArrives()
    {
        using var temp = new TempFolder();
        var paths = AccountStorage.For(temp.Path, 42);
        var database = await Library.OpenDatabaseAsync(paths.Database);
        await database.Media.ApplyCloudBatchAsync([], [Row("a", At(Newest, 10), 1), Row("b", At(Middle, 10), 2)]);

        using var library = await Library.AdoptAsync(database);
        Assert.Equal((2, 2), (library.Count, library.Days.Days));
        Assert.Equal(["a", "b"], library.Spine.Id);

        await database.Media.ApplyCloudBatchAsync([], [Row("c", At(Newest, 12), 3)]);
        await library.RefreshAsync();
        Assert.Equal(["c", "a", "b"], library.Spine.Id);
        Assert.Equal(2, library.Days.CountOn(0));
        Assert.Equal(["c", "a"], (await library.WindowAsync(0, 2)).Select(r => r.Id));
    }
}
