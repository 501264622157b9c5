namespace Galvabex.Telegram;

/// <summary>
/// One thumbnail rendition offered for a file — just the three numbers needed to pick one,
/// free of any TdLib or downloading concern, so the choice can be tested on its own.
/// </summary>
public readonly record struct PreviewSize(int FileId, int Width, int Height)
{
    /// <summary>The shorter of the two sides.</summary>
    public int Shortest => Math.Min(Width, Height);
}
