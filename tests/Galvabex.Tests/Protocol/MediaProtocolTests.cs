/*
 * Checks the caption format MediaProtocol writes and reads: a date line in the given time zone, a
 * millisecond timestamp line, and a filename line. The key joins filename and timestamp with an
 * underscore. A caption without a timestamp gives no key. A timestamp given in seconds is scaled
 * to milliseconds. Photos and videos take the caption's filename, and documents keep their own
 * unless it is blank.
 */
using Galvabex.Protocol;

namespace Galvabex.Tests.Protocol;

public sealed class MediaProtocolTests
{
    [Fact]
    public void ACaptionIsBuiltAndReadBack()
    {
        // UTC fixes the date line at 2023-11-14 for this timestamp.
        var caption = MediaProtocol.EncodeCaption(1_700_000_000_000, "IMG 0001.jpg", TimeZoneInfo.Utc);

        Assert.Equal("2023-11-14\n1700000000000\nIMG 0001.jpg", caption);
        Assert.Equal(1_700_000_000_000, MediaProtocol.DecodeTimestamp(caption));
        Assert.Equal("IMG 0001.jpg", MediaProtocol.DecodeFilename(caption));
        Assert.Equal(new DateOnly(2023, 11, 14), MediaProtocol.DecodeDate(caption));
        Assert.Equal(new RemoteKey("IMG 0001.jpg_1700000000000", "IMG 0001.jpg", 1_700_000_000_000), MediaProtocol.FromMessage(true, "photo.jpg", caption));
    }

    [Fact]
    public void ACaptionWithoutATimestampGivesNoKey()
    {
        const string note = "holiday\nnot a number\nbeach.jpg";

        Assert.Null(MediaProtocol.DecodeTimestamp(note));
        Assert.Null(MediaProtocol.FromMessage(true, "beach.jpg", note));
        Assert.Null(MediaProtocol.FromMessage(false, "report.pdf", null));
        // long.MaxValue milliseconds is beyond any date, so encoding throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => MediaProtocol.EncodeCaption(long.MaxValue, "x.jpg", TimeZoneInfo.Utc));
    }

    [Fact]
    public void SecondsAreReadAsMillisecondsAndAnUndatedFirstLineFallsBackToTheTimestamp()
    {
        // CRLF separators are accepted; 1700000000 is read as seconds and scaled by 1000, and
        // "someday" is no date, so the date comes from the timestamp.
        const string caption = "someday\r\n1700000000\r\nscan.png";

        Assert.Equal(1_700_000_000_000, MediaProtocol.DecodeTimestamp(caption));
        Assert.Equal(new DateOnly(2023, 11, 14), MediaProtocol.DecodeDate(caption));
        Assert.Equal("scan.png_1700000000000", MediaProtocol.Key("scan.png", 1_700_000_000));
    }

    [Fact]
    public void MediaNameThemselvesFromTheCaptionAndDocumentsFromTheirFile()
    {
        const string caption = "2023-11-14\n1700000000000\nfrom-caption.jpg";

        Assert.Equal("from-caption.jpg", MediaProtocol.FromMessage(true, "own.jpg", caption)!.Filename);
        Assert.Equal("own.pdf", MediaProtocol.FromMessage(false, "own.pdf", caption)!.Filename);
        // The caption's filename line is empty, so the media keeps its own name.
        Assert.Equal("own.jpg", MediaProtocol.FromMessage(true, "own.jpg", "2023-11-14\n1700000000000\n")!.Filename);
        // A blank document name falls back to the caption's filename.
        Assert.Equal("from-caption.jpg", MediaProtocol.FromMessage(false, " \t", caption)!.Filename);
        Assert.Equal(MediaType.Video, MediaProtocol.MediaTypeFromMimeType("video/mp4"));
        Assert.Equal(MediaType.Unknown, MediaProtocol.MediaTypeFromMimeType("application/pdf"));
    }
}
