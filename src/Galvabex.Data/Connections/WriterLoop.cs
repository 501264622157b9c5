using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;

namespace Galvabex.Data.Connections;

/// <summary>
/// The single thread that owns the read–write connection. Writes are
/// serialized here rather than locked at each call site: there is exactly one
/// writing connection, and funnelling its use through one thread makes "a
/// write is in flight" a fact with one owner instead of a property every
/// method has to remember.
/// </summary>
/// <remarks>
/// The connection is lazy: the first work item opens it, on the writer
/// thread.
/// </remarks>
internal sealed class WriterLoop : IDisposable
{
    private readonly string _connectionString;
    /// <summary>
    /// ConcurrentQueue keeps writes in the order they were submitted.
    /// </summary>
    private readonly BlockingCollection<Action> _queue = new(new ConcurrentQueue<Action>());
    private readonly Thread _thread;

    // Confined to _thread: it is checked and assigned only from work on that
    // thread.
    private SqliteConnection? _connection;

    internal WriterLoop(string connectionString)
    {
        _connectionString = connectionString;
        // A background thread does not keep the process alive if Dispose is never called.
        _thread = new Thread(Drain)
        {
            IsBackground = true,
            Name = "galvabex-db-writer",
        };
        _thread.Start();
    }

    internal Task<T> RunAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(work);

        var completion = new TaskCompletionSource<T>(
            TaskCreationOptions.RunContinuationsAsynchronously);

        try
        {
            _queue.Add(() =>
            {
                // Cancellation is checked only before the work starts; once work has begun, it
                // runs to completion.
                if (cancellationToken.IsCancellationRequested)
                {
                    // Cancelled while it waited: not executed, not completed,
                    // which is the whole point of checking here.
                    completion.TrySetCanceled(cancellationToken);
                    return;
                }

                try
                {
                    // A failure while opening is handed to this item's caller, and the next item
                    // tries to open again because _connection is still null.
                    _connection ??= OpenConnection(_connectionString);
                    // TrySetResult and TrySetException are used so a completion that is already
                    // settled is never set a second time.
                    completion.TrySetResult(work(_connection));
                }
                catch (Exception ex)
                {
                    completion.TrySetException(ex);
                }
            }, CancellationToken.None);
        }
        catch (InvalidOperationException)
        {
            // CompleteAdding already ran. Returning this instead of throwing
            // keeps the failure on the awaited path, where the caller looks.
            completion.TrySetException(new ObjectDisposedException(
                nameof(WriterLoop), "The database has been closed."));
        }

        return completion.Task;
    }

    private void Drain()
    {
        foreach (var item in _queue.GetConsumingEnumerable())
        {
            item();
        }

        // The connection is closed on the writer thread, after the queue has been fully drained.
        _connection?.Dispose();
        _connection = null;
    }

    private static SqliteConnection OpenConnection(string connectionString)
    {
        var connection = new SqliteConnection(connectionString);
        try
        {
            connection.Open();
            SqlitePragmas.ConfigureWriter(connection);
            return connection;
        }
        catch
        {
            // A handle that opened but failed its pragma check must not be
            // kept, or it would be used as if it were in service — the same
            // rule ReaderPool keeps.
            connection.Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        // A second call returns early, so Dispose is idempotent.
        if (_queue.IsAddingCompleted)
        {
            return;
        }

        // Items already queued still run before Join returns; only new submissions are refused.
        _queue.CompleteAdding();
        _thread.Join();
        _queue.Dispose();
    }
}
