using Microsoft.Data.Sqlite;

using Galvabex.Data.Connections;
using Galvabex.Data.Migrations;
using Galvabex.Data.Repositories;

namespace Galvabex.Data;

// SQLite store for cached media items.
//
// Owns a single writer connection serialised through WriterLoop, and three
// reader connections for concurrent lookups. Pooling is off, so no pooled
// connection holds the file past a single operation.
public sealed class GalvabexDatabase : IDisposable, ISqliteStore
{
    /// <summary>
    /// Three readers let up to three lookups run at once alongside the single writer.
    /// </summary>
    private const int ReaderConnections = 3;

    private readonly WriterLoop _writer;
    private readonly ReaderPool _readers;

    private bool _disposed;

    private GalvabexDatabase(WriterLoop writer, ReaderPool readers)
    {
        _writer = writer;
        _readers = readers;

        Media = new MediaRepository(this);
        Settings = new SettingsRepository(this);
        Deletions = new DeletionJournal(this);
    }

    // The media repository.
    public MediaRepository Media { get; }

    // The settings repository.
    public SettingsRepository Settings { get; }

    // The deletion journal: message ids of remotely deleted channel
    // messages.
    public DeletionJournal Deletions { get; }

    // Schema version read after migration during OpenAsync.
    public int SchemaVersionAtOpen { get; private init; }

    // Opens (creating the file as needed) the database at `path`, applying
    // migrations synchronously through the writer so the file is fully
    // formed before OpenAsync returns.
    public static async Task<GalvabexDatabase> OpenAsync(
        string path,
        CancellationToken cancellationToken = default)
    {
        // A null, empty or whitespace path throws before anything touches the file system.
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        var directory = Path.GetDirectoryName(Path.GetFullPath(path));

        // A bare file name has no directory part, so creation is skipped.
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var writer = new WriterLoop(WriterConnectionString(path));

        try
        {
            // The method-group form hands MigrationLadder.Apply only the connection, unlike the
            // other stores that pass their own step list.
            var version = await writer
                .RunAsync<int>(MigrationLadder.Apply, cancellationToken)
                .ConfigureAwait(false);

            // Readers open ReadOnly, so they are created only after the writer has created and
            // migrated the file.
            var readers = new ReaderPool(ReaderConnectionString(path), ReaderConnections);

            return new GalvabexDatabase(writer, readers) { SchemaVersionAtOpen = version };
        }
        catch
        {
            // Dispose the writer so a failed open does not leak its
            // connection or background task.
            writer.Dispose();

            throw;
        }
    }

    /// <summary>
    /// Repositories call these directly; the ISqliteStore members below forward here, so both paths
    /// share the disposed check.
    /// </summary>
    internal Task<T> WriteAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken)
    {
        // After Dispose this throws rather than queueing work on a disposed writer.
        ObjectDisposedException.ThrowIf(_disposed, this);

        return _writer.RunAsync(work, cancellationToken);
    }

    internal Task<T> ReadAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        return _readers.RunAsync(work, cancellationToken);
    }

    Task<T> ISqliteStore.WriteAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken) => WriteAsync(work, cancellationToken);

    Task<T> ISqliteStore.ReadAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken) => ReadAsync(work, cancellationToken);

    // Cache=Private on both roles: a shared cache would turn a read during a
    // write into an immediate table-lock error instead of a WAL snapshot.
    private static string WriterConnectionString(string path)
    {
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Pooling = false,
            Cache = SqliteCacheMode.Private,
        };

        return builder.ToString();
    }

    private static string ReaderConnectionString(string path)
    {
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = SqliteOpenMode.ReadOnly,
            Pooling = false,
            Cache = SqliteCacheMode.Private,
        };

        return builder.ToString();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // The flag is set first, so repeated Dispose calls return early and new reads or writes
        // throw.
        _disposed = true;

        // Readers are disposed before the writer.
        _readers.Dispose();
        _writer.Dispose();
    }
}
