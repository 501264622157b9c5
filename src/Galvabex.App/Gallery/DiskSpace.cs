namespace Galvabex.App.Gallery;

/// <summary>
/// One drive, by its name ("D:"), its size and what is free on it.
/// </summary>
public sealed record DiskSpace(string Name, long Total, long Free)
{
    /// <summary>What is taken: the size less what is free.</summary>
    public long Used => Math.Max(0, Total - Free);
}
