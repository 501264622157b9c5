/*
 * Checks the photo viewer's helpers: wheel zoom about the pointer with the pan kept on the
 * picture, the banking of part wheel notches, safe names for a saved copy, a decode queue ordered
 * by distance from a centre, and the account page's tallies.
 */
using Galvabex.App.Gallery;
using Galvabex.Data.Model;

namespace Galvabex.Tests.App.Gallery;

public sealed class ViewerTests
{
    [Fact]
    public void TheWheelZoomsAboutThePointerAndThePanStaysOnThePicture()
    {
        // An 800 × 600 picture in an 800 × 600 stage, wheeled in twice at (600, 300) as the viewer does.
        var zoom = PhotoZoom.None;
        foreach (var delta in new[] { 120, 120 })
        {
            zoom = PhotoZoom.Towards(zoom, PhotoZoom.Scaled(zoom.Scale, delta / WheelStep.Notch), 600, 300, 800, 600);
            zoom = PhotoZoom.Settled(zoom, 800, 600, 800, 600);
        }
        // Two notches at 1.25 each give 1.5625; the pointer sits 200 right of the stage centre, so
        // the pan goes to −200 × 0.25 = −50 and then −50 − 250 × 0.25 = −112.5, keeping that point
        // still.
        Assert.Equal(1.5625, zoom.Scale);
        Assert.Equal(-112.5, zoom.PanX, 9);
        Assert.Equal(0, zoom.PanY, 9);

        // At 1.5625 the picture is 1250 wide, 450 more than the stage, so PanX clamps to −225; at
        // 937.5 high there is room for a PanY of 40.
        zoom = PhotoZoom.Settled(PhotoZoom.Panned(zoom, -900, 40), 800, 600, 800, 600);
        Assert.Equal((-225, 40), (zoom.PanX, zoom.PanY));  // held where the picture's edge meets the stage's
        Assert.Equal(PhotoZoom.Most, PhotoZoom.Scaled(6, 2));
        Assert.True(PhotoZoom.Settled(zoom with { Scale = PhotoZoom.Scaled(zoom.Scale, -5) }, 800, 600, 800, 600) is { IsFitted: true, PanX: 0, PanY: 0 });
    }

    [Fact]
    public void WheelStepsBankPartNotchesAndDropThemOnAReverse()
    {
        Assert.Equal((0, 40), WheelStep.Add(0, 40));
        // A positive delta reaching 120 comes back as one notch with a negative sign, and the bank
        // empties.
        Assert.Equal((-1, 0), WheelStep.Add(80, 40));
        Assert.Equal((-2, 60), WheelStep.Add(0, 300));
        // A reverse drops the banked 60 rather than netting it against −120.
        Assert.Equal((1, 0), WheelStep.Add(60, -120));
    }

    [Fact]
    public void ASavedCopyIsOfferedUnderItsOwnNameMadeSafe()
    {
        Assert.Equal(("IMG_4127", ".JPG"), SaveNames.Suggest("IMG_4127.JPG", MessageKind.Photo));
        // The folder part goes, and the colon and question mark become underscores.
        Assert.Equal(("report_final_", ".pdf"), SaveNames.Suggest("inbox/report:final?.pdf", MessageKind.Document));
        Assert.Equal(("clip", ".mp4"), SaveNames.Suggest("clip.b!n", MessageKind.Video));
        // A reserved device name gets an underscore, and a bad or missing extension takes the one
        // for the kind.
        Assert.Equal(("CON_", ".jpg"), SaveNames.Suggest("CON", MessageKind.Photo));
        Assert.Equal((string.Empty, ".jpg"), SaveNames.Suggest(null!, MessageKind.Photo));
    }

    [Fact]
    public void DecodesAreServedNearestTheMiddleFirstAndNeverTwiceAtOnce()
    {
        var decodes = new DecodeScheduler(3);
        decodes.Recentre(10);
        foreach (var (index, key) in new[] { (2, "a"), (11, "b"), (25, "c"), (8, "d") })
        {
            decodes.Submit(new DecodeRequest(index, key, 256));
        }
        // With the centre at 10, item 25 is farthest, so it is the one refused.
        Assert.Equal(3, decodes.PendingCount);  // the farthest went over capacity

        Assert.Equal("b", decodes.Take()!.Key);
        decodes.Submit(new DecodeRequest(11, "b", 256));
        Assert.Equal(2, decodes.PendingCount);  // in flight, so not asked for again
        decodes.Recentre(0);
        Assert.Equal("a", decodes.Take()!.Key);
        decodes.Complete("b");
        decodes.Submit(new DecodeRequest(11, "b", 512));
        // Trim drops b at 11, outside the range, and keeps d at 8.
        decodes.Trim(new ItemRange(5, 10));
        Assert.Equal("d", decodes.Take()!.Key);
        Assert.Null(decodes.Take());
        decodes.Submit(new DecodeRequest(3, "e", 256));
        decodes.Trim(new ItemRange(0, 0));
        Assert.Equal(0, decodes.PendingCount);
    }

    [Fact]
    public void TheAccountPageCountsTheChannelAndTheFolderApart()
    {
        MediaSize[] media =
        [
            new("p", "Photo", 10, false), new("v", "Video", 20, false), new("x", "Unknown", 5, false), new("g", "Photo", 7, true),
        ];
        MirrorPlacement[] placements =
        [
            new("p", MirrorState.Mirrored, "p.jpg", null, null, 1, null),
            new("g", MirrorState.Mirrored, "g.jpg", 8, null, 1, null),
            new("v", MirrorState.Wanted, "v.mp4", 20, null, 1, null),
        ];

        Assert.Equal(new LibraryTally(1, 1, 35), AccountTotals.InChannel(media));
        // Only mirrored placements count; g's size comes from its placement (8) and p's from its
        // media row (10).
        Assert.Equal(new LibraryTally(2, 0, 18), AccountTotals.InFolder(media, placements));
        Assert.Equal((0.25, 0d), (AccountTotals.Share(1, 4), AccountTotals.Share(5, 0)));
        Assert.Null(AccountTotals.DiskOf(null));
        Assert.True(AccountTotals.DiskOf(Path.GetTempPath()) is { Total: > 0 } disk && disk.Used <= disk.Total);
    }
}
