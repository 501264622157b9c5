namespace Galvabex.Data;

public interface IChannelReader
{
    /// <summary>
    /// Opens the channel file and drains the carrier message.
    /// </summary>
    Task<ChannelDownload?> FetchAsync(
        long messageId,
        IProgress<long>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes an int file id, while FetchAsync takes a long message id; the two are not
    /// interchangeable.
    /// </summary>
    Task ReleaseAsync(int fileId, CancellationToken cancellationToken = default);
}
