namespace Galvabex.Mirror;

/// <summary>Where a file stands in a pass's downloads.</summary>
public enum TransferState
{
    Waiting,
    Downloading,
    Done,
    Skipped,
    Failed,
    Stopped,
}

/// <summary>One file of a pass as it moves from one state to the next.</summary>
/// <param name="Size">The file's size on the channel, when known.</param>
public sealed record TransferStep(string Id, string FileName, long? Size, TransferState State)
{
    /// <summary>Why the file failed or was skipped; null when there is nothing to say.</summary>
    public string? Reason { get; init; }
}

/// <summary>Told of each step of a <see cref="MirrorEngine"/> pass, on the pass's thread.</summary>
public interface ITransferLog
{
    /// <summary>A file changed state.</summary>
    void Note(TransferStep step);

    /// <summary>The pass is about to fetch; <paramref name="wanted"/> files are still to come.</summary>
    void Beginning(int wanted);

    /// <summary>Bytes downloaded so far for the file <paramref name="id"/>.</summary>
    void Progress(string id, long downloaded);
}
