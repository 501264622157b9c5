using System.Globalization;
using Galvabex.App.Sync;
using Galvabex.Mirror;

namespace Galvabex.App.Diagnostics;

/// <summary>
/// A download part-way through, written into the journal for posed screens: photos settled over
/// a few days, one skipped, one failed, and a video still coming in. Every step's id starts with
/// <c>pose-</c>.
/// </summary>
public static class TransferPose
{
    /// <summary>How many files the posed download counts.</summary>
    public const int Total = 1240;

    /// <summary>How far through the posed download is.</summary>
    public const double Through = 0.37;

    public static void Fill(DownloadJournal journal)
    {
        ArgumentNullException.ThrowIfNull(journal);
        // Begin comes first so the total is set before any step is noted.
        journal.Begin(Total);

        for (int i = 0; i < 2; i++)
        {
            // With i at 0 and 1 these are IMG_20260812_120000.jpg (1,800,000 bytes) and
            // IMG_20260812_120217.jpg (2,197,331 bytes).
            Settle(journal, Photo("20260812", i), TransferState.Done);
        }

        Settle(journal, new TransferStep("pose-skipped", "IMG_20260813_090412.jpg", null, TransferState.Skipped), TransferState.Skipped);
        // The failed step is built mid-download with a size, and Settle then marks it failed.
        Settle(journal, new TransferStep("pose-failed", "VID_20260813_201530.mp4", 88_342_118L, TransferState.Downloading), TransferState.Failed);

        for (int i = 0; i < 2; i++)
        {
            Settle(journal, Photo("20260814", i), TransferState.Done);
        }

        journal.Note(new TransferStep("pose-fetching", "VID_20260814_183012.mp4", 50_331_648L, TransferState.Downloading));
        // 18,622,709 of 50,331,648 bytes is about 0.37 of the file, matching Through.
        journal.Progress("pose-fetching", 18_622_709L);
    }

    private static TransferStep Photo(string day, int i)
    {
        // Minutes are i*2 and seconds are i*17, each taken mod 60. This keeps names per day
        // distinct for small i and always two digits.
        string name = string.Create(CultureInfo.InvariantCulture, $"IMG_{day}_12{i * 2 % 60:D2}{i * 17 % 60:D2}.jpg");
        // Sizes start at 1,800,000 bytes and grow by 397,331 per index, wrapping under 4,200,000
        // more.
        long size = 1_800_000L + (i * 397_331L % 4_200_000L);
        return new TransferStep("pose-" + name, name, size, TransferState.Downloading);
    }

    /// <summary>Notes the step as under way, then as it ended.</summary>
    private static void Settle(DownloadJournal journal, TransferStep step, TransferState outcome)
    {
        // Each step passes through Downloading before its outcome, the way a real transfer is
        // noted.
        journal.Note(step with { State = TransferState.Downloading });
        journal.Note(step with { State = outcome });
    }
}
