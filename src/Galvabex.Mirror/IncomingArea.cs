using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Galvabex.Mirror;

public readonly record struct IncomingCleanup(int Removed, int Failed);

/// <summary>Whether the volume has room for what a pass wants.</summary>
public enum FreeSpaceVerdict
{
    /// <summary>The volume's free space could not be read.</summary>
    Unknown,
    Enough,
    Insufficient,
}

/// <summary>Free space on the volume behind the mirror root versus wanted bytes plus headroom.</summary>
public sealed record FreeSpaceReport
{
    public required FreeSpaceVerdict Verdict { get; init; }
    public required long WantedBytes { get; init; }
    public long? AvailableBytes { get; init; }
    public long HeadroomBytes { get; init; }
}

/// <summary>
/// The in-progress space on the mirror disk. Everything in it is in-progress bytes, so a run may empty it outright:
/// PrepareForRun clears items left by an aborted run.
/// </summary>
public sealed class IncomingArea
{
    public const string ControlFolderName = ".galvabex";
    public const string StagingFolderName = "incoming";
    public const string PartExtension = ".part";
    /// <summary>
    /// 256 MiB is kept free on top of what a pass asks for.
    /// </summary>
    public const long Headroom = 256L * 1024 * 1024;
    private const int NameBytes = 16;

    private readonly string _extendedFullPath;

    public IncomingArea(string mirrorRoot)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(mirrorRoot);
        // A relative root would resolve against the current directory and could move the staging
        // area.
        if (!Path.IsPathFullyQualified(mirrorRoot))
            throw new ArgumentException("A mirror root has to be an absolute path.", nameof(mirrorRoot));

        MirrorRoot = Path.GetFullPath(mirrorRoot);
        ControlFolder = Path.Combine(MirrorRoot, ControlFolderName);
        FullPath = Path.Combine(ControlFolder, StagingFolderName);
        _extendedFullPath = MirrorLayout.ExtendedPath(FullPath);
    }

    public string MirrorRoot { get; }
    public string ControlFolder { get; }
    public string FullPath { get; }

    /// <summary>Create <c>incoming</c>, hide the control folder, and clear whatever a previous run left behind.</summary>
    public IncomingCleanup PrepareForRun()
    {
        // The folder is created before it is listed, so a first run finds it empty instead of
        // failing. This also creates the control folder that is hidden next.
        Directory.CreateDirectory(_extendedFullPath);
        HideControlFolder();

        var removed = 0;
        var failed = 0;
        IEnumerable<string> entries;
        try
        {
            entries = Directory.EnumerateFileSystemEntries(_extendedFullPath);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // If the folder cannot be listed, this counts as one failure with nothing removed, and
            // the run goes on.
            return new IncomingCleanup(0, 1);
        }

        foreach (var entry in entries)
        {
            try
            {
                // A subfolder is deleted with its contents. Anything else is treated as a file.
                if (Directory.Exists(entry))
                    Directory.Delete(entry, recursive: true);
                else
                    File.Delete(entry);
                removed++;
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                // One undeletable entry is counted and skipped, so the rest of the area is still
                // cleared.
                failed++;
            }
        }
        return new IncomingCleanup(removed, failed);
    }

    /// <summary>
    /// The in-progress copy of one remote file, derived from `itemKey` alone and independent of where the file will land:
    /// the first 16 bytes of the SHA-256 hash of its UTF-8 bytes, in lowercase hex.
    /// </summary>
    public string StagingPathFor(string itemKey)
    {
        ArgumentException.ThrowIfNullOrEmpty(itemKey);
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(itemKey));
        // Sixteen bytes of hash give 32 hex characters, so every staging name is 32 characters
        // plus ".part". The same key always maps to the same file, whichever run asks.
        return Path.Combine(FullPath, Convert.ToHexStringLower(hash.AsSpan(0, NameBytes)) + PartExtension);
    }

    /// <summary>Free space on the volume behind the mirror root versus wanted bytes plus headroom.</summary>
    public FreeSpaceReport CheckFreeSpace(long wantedBytes)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(wantedBytes);

        long? availableBytes = null;
        try
        {
            // DriveInfo resolves the volume from the mirror root. A root it cannot resolve leaves
            // the verdict Unknown instead of throwing.
            var drive = new DriveInfo(MirrorRoot);
            if (drive.IsReady)
                availableBytes = drive.AvailableFreeSpace;
        }
        catch (Exception error) when (error is ArgumentException or IOException or UnauthorizedAccessException)
        {
            // No readable volume figure. Verdict stays Unknown.
        }

        // The headroom is taken off the free space rather than added to the wanted bytes, so a
        // large wanted value cannot overflow. With 1 GiB free, up to 768 MiB counts as Enough.
        var verdict = availableBytes is not { } free
            ? FreeSpaceVerdict.Unknown
            : wantedBytes <= free - Headroom ? FreeSpaceVerdict.Enough : FreeSpaceVerdict.Insufficient;

        return new FreeSpaceReport
        {
            Verdict = verdict,
            WantedBytes = wantedBytes,
            AvailableBytes = availableBytes,
            HeadroomBytes = Headroom,
        };
    }

    /// <summary>The control folder that would hold the incoming area.</summary>
    public static string ControlFolderOf(string mirrorRoot)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(mirrorRoot);
        // The path is not normalized here, so it matches FullPath only for a root that is already
        // in full form.
        return Path.Combine(mirrorRoot, ControlFolderName);
    }

    private void HideControlFolder()
    {
        try
        {
            var extendedControl = MirrorLayout.ExtendedPath(ControlFolder);
            var attrs = File.GetAttributes(extendedControl);
            if ((attrs & FileAttributes.Hidden) == 0)
                File.SetAttributes(extendedControl, attrs | FileAttributes.Hidden);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            // Cosmetic — the folder still works unmarked.
        }
    }
}
