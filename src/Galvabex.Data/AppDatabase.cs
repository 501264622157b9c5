using System.Collections.Immutable;
using System.Runtime.InteropServices;

using Galvabex.Data.Connections;
using Galvabex.Data.Migrations;
using Galvabex.Data.Repositories;

using Microsoft.Data.Sqlite;

namespace Galvabex.Data;

// One-file SQLite store for application settings.
//
// One writer and one shared reader, both opening and closing a connection
// per operation (Pooling=false).
public sealed class AppDatabase : IDisposable, ISqliteStore
{
    // The database file name.
    internal const string DatabaseName = "app.db";

    // One reader: settings are read rarely.
    private const int ReaderConnections = 1;

    /// <summary>
    /// Migration steps applied in order when the store opens. SchemaVersionAtOpen holds the version
    /// MigrationLadder.Apply returns for this list.
    /// </summary>
    internal static readonly ImmutableArray<Migration> Steps =
        ImmutableCollectionsMarshal.AsImmutableArray([
            new Migration(1, "initial schema: settings", "app-schema.sql"),
        ]);

    private readonly WriterLoop _writer;
    private readonly ReaderPool _readers;

    private bool _disposed;

    private AppDatabase(WriterLoop writer, ReaderPool readers)
    {
        _writer = writer;
        _readers = readers;

        Settings = new SettingsRepository(this);
    }

    // The settings repository.
    public SettingsRepository Settings { get; }

    // Schema version read after migration during OpenAsync.
    public int SchemaVersionAtOpen { get; private init; }

    // Opens (creating the file as needed) the store at `path`, applying
    // migrations synchronously through the writer so the file is fully
    // formed before OpenAsync returns.
    public static async Task<AppDatabase> OpenAsync(
        string path,
        CancellationToken cancellationToken = default)
    {
        // A null, empty or whitespace path throws before any directory or connection is created.
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        var directory = Path.GetDirectoryName(Path.GetFullPath(path));

        // A bare file name gives an empty directory, so nothing is created and the file lands in
        // the working directory.
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var writer = new WriterLoop(WriterConnectionString(path));

        try
        {
            // Migrations run on the writer loop, so they finish before any reader connection
            // exists and before the store is returned.
            var version = await writer
                .RunAsync(connection => MigrationLadder.Apply(
                    connection, Steps, DatabaseName), cancellationToken)
                .ConfigureAwait(false);

            // The reader pool is only built once the schema is in place; a read-only connection
            // could not create the file.
            var readers = new ReaderPool(ReaderConnectionString(path),
                ReaderConnections);

            return new AppDatabase(writer, readers) { SchemaVersionAtOpen = version };
        }
        catch
        {
            // Only the writer exists at this point; disposing it keeps a failed open or cancelled
            // migration from leaving its loop running.
            writer.Dispose();

            throw;
        }
    }

    Task<T> ISqliteStore.WriteAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken)
    {
        // Once disposed, new work fails fast here instead of being queued on a loop that has been
        // shut down.
        ObjectDisposedException.ThrowIf(_disposed, this);

        return _writer.RunAsync(work, cancellationToken);
    }

    Task<T> ISqliteStore.ReadAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        return _readers.RunAsync(work, cancellationToken);
    }

    // Cache=Private for both roles: a shared cache would turn a read during a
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

        // The flag is set before the pools are disposed, so a second Dispose returns early and a
        // new operation throws.
        _disposed = true;

        // Readers are disposed first and the writer last, mirroring the order in which they were
        // created at open.
        _readers.Dispose();
        _writer.Dispose();
    }
}
