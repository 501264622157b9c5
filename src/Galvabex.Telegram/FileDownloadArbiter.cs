using System.Collections.Concurrent;

namespace Galvabex.Telegram;

/// <summary>
/// One lease per remote file: work under a file's lease waits for any other work under the same
/// file's lease to finish, while different files go ahead side by side.
/// </summary>
public sealed class FileDownloadArbiter
{
    private readonly ConcurrentDictionary<int, SemaphoreSlim> _leases = new();

    public async Task<T> WithLeaseAsync<T>(int fileId, Func<CancellationToken, Task<T>> work, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(work);
        var lease = _leases.GetOrAdd(fileId, _ => new SemaphoreSlim(1, 1));
        await lease.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await work(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            lease.Release();
        }
    }
}
