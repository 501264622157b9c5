using Galvabex.Data.Model;
using Galvabex.Protocol;

namespace Galvabex.App.Gallery;

/// <summary>
/// The account page's figures: what the channel holds, what the folder holds, the drive the folder is on, and the share
/// one size is of another.
/// </summary>
public static class AccountTotals
{
    /// <summary>The part over the whole, 0 when there is no whole to measure against.</summary>
    public static double Share(long part, long whole)
        => whole > 0 ? (double)part / whole : 0;

    /// <summary>
    /// What the channel holds: every row still in it, photos and videos counted by type, and every known size summed.
    /// </summary>
    public static LibraryTally InChannel(IReadOnlyList<MediaSize> media)
    {
        ArgumentNullException.ThrowIfNull(media);
        long photos = 0, videos = 0, bytes = 0;
        foreach (var row in media)
        {
            // A row gone from the channel is kept for the folder, but is no longer in the cloud.
            if (row.CloudGone)
            {
                continue;
            }

            photos += IsA(row, MediaType.Photo) ? 1 : 0;
            videos += IsA(row, MediaType.Video) ? 1 : 0;
            bytes += row.Size ?? 0;
        }

        return new LibraryTally(photos, videos, bytes);
    }

    /// <summary>
    /// What the folder holds: the placements mirrored there, typed by their rows, sized by the placement or else by the
    /// row.
    /// </summary>
    public static LibraryTally InFolder(IReadOnlyList<MediaSize> media, IReadOnlyList<MirrorPlacement> placements)
    {
        ArgumentNullException.ThrowIfNull(media);
        ArgumentNullException.ThrowIfNull(placements);
        var rows = new Dictionary<string, MediaSize>(media.Count, StringComparer.Ordinal);
        foreach (var row in media)
        {
            rows[row.Id] = row;
        }

        long photos = 0, videos = 0, bytes = 0;
        foreach (var placement in placements)
        {
            if (placement.State != MirrorState.Mirrored)
            {
                continue;
            }

            var known = rows.TryGetValue(placement.Id, out var row);
            photos += known && IsA(row, MediaType.Photo) ? 1 : 0;
            videos += known && IsA(row, MediaType.Video) ? 1 : 0;
            bytes += placement.Size ?? (known ? row.Size : null) ?? 0;
        }

        return new LibraryTally(photos, videos, bytes);
    }

    /// <summary>The drive a folder is on, or null when it cannot be read (no such drive, or not ready).</summary>
    public static DiskSpace? DiskOf(string? path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        try
        {
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))!);
            if (!drive.IsReady)
            {
                return null;
            }

            // "D:\" is named "D:"; a root that is only a separator keeps it.
            var name = drive.Name.Length > 1 ? drive.Name.TrimEnd('\\', '/') : drive.Name;
            return new DiskSpace(name, drive.TotalSize, drive.TotalFreeSpace);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return null;
        }
    }

    /// <summary>The type column holds the media type's name.</summary>
    private static bool IsA(MediaSize row, MediaType type)
        => string.Equals(row.Type, type.ToString(), StringComparison.Ordinal);
}
