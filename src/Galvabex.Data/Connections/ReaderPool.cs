using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;

namespace Galvabex.Data.Connections;

/// <summary>
/// A bounded pool of read connections.
///
/// WAL makes a reader and the writer independent: a reader gets a snapshot of
/// the main file (the commit it begins at) and the writer proceeds without
/// disturbing it, so a reader needs no queue position against writes — that is
/// the whole reason writes go through <c>WriterLoop</c> and only those.
///
/// The pool itself is a <see cref="SemaphoreSlim"/> plus a
/// <see cref="ConcurrentBag{T}"/> rather than a producer/consumer queue: a
/// connection is exclusive to one caller while it is held and handed back only
/// on completion, so there is nothing to coordinate beyond the permit count.
/// </summary>
internal sealed class ReaderPool : IDisposable
{
    private readonly SemaphoreSlim _slots;
    private readonly ConcurrentBag<SqliteConnection> _idle = new();
    private readonly ConcurrentBag<SqliteConnection> _all = new();
    private readonly string _connectionString;
    private volatile bool _disposed;

    internal ReaderPool(string connectionString, int size)
    {
        // A size of 0 would create a semaphore that no caller could ever acquire.
        ArgumentOutOfRangeException.ThrowIfLessThan(size, 1);

        _connectionString = connectionString;
        _slots = new SemaphoreSlim(size, size);
    }

    internal async Task<T> RunAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(work);
        ObjectDisposedException.ThrowIf(_disposed, this);

        // The permit is taken before any connection, so at most size connections are ever created.
        await _slots.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The work runs on the thread pool because SqliteConnection calls are synchronous.
            return await Task.Run(
                () =>
                {
                    var connection = Rent();
                    try
                    {
                        return work(connection);
                    }
                    finally
                    {
                        // The connection goes back to the idle set even when work throws, so it is
                        // reused rather than lost.
                        _idle.Add(connection);
                    }
                },
                cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // The permit is released only after the connection is back in the idle set, so the
            // next holder can take it.
            _slots.Release();
        }
    }

    private SqliteConnection Rent()
    {
        if (_idle.TryTake(out var connection))
        {
            return connection;
        }

        var created = new SqliteConnection(_connectionString);
        try
        {
            created.Open();
            SqlitePragmas.ConfigureReader(created);
        }
        catch
        {
            // A handle that never opened must not be tracked, or Dispose would
            // close something that was never in service.
            created.Dispose();
            throw;
        }

        // Only opened and configured connections are tracked, so Dispose closes each live
        // connection once.
        _all.Add(created);
        return created;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        // Every connection ever created is closed, whether it is idle or still held.
        foreach (var connection in _all)
        {
            connection.Dispose();
        }

        _slots.Dispose();
    }
}
