using System.Collections.Immutable;
using System.Runtime.InteropServices;

using Galvabex.Data.Connections;
using Galvabex.Data.Migrations;
using Galvabex.Data.Repositories;

using Microsoft.Data.Sqlite;

namespace Galvabex.Data;

// SQLite mirror of the shared Bluesky sidecars.
//
// A separate store with its own file (mirror.db), migration version and
// schema.
public sealed class MirrorDatabase : IDisposable
{
    // The database file name.
    internal const string DatabaseName = "mirror.db";

    // Two shared reader connections, so reads do not queue behind the
    // writer loop.
    private const int ReaderConnections = 2;

    /// <summary>
    /// Versions here are separate from app.db and the media store; the mirror file migrates on its
    /// own ladder.
    /// </summary>
    internal static readonly ImmutableArray<Migration> Steps =
        ImmutableCollectionsMarshal.AsImmutableArray([
            new Migration(1, "initial schema: mirror, settings", "mirror-schema.sql"),
        ]);

    private readonly WriterLoop _writer;
    private readonly ReaderPool _readers;

    private bool _disposed;

    private MirrorDatabase(WriterLoop writer, ReaderPool readers)
    {
        _writer = writer;
        _readers = readers;

        Entries = new MirrorRepository(this);
        Settings = new MirrorSettingsRepository(this);
    }

    // The post index.
    public MirrorRepository Entries { get; }

    // Mirror preferences.
    public MirrorSettingsRepository Settings { get; }

    // Schema version read after migration during OpenAsync.
    public int SchemaVersionAtOpen { get; private init; }

    // Opens (creating the file as needed) the mirror database at `path`,
    // applying migrations synchronously through the writer so the file is
    // fully formed before OpenAsync returns.
    public static async Task<MirrorDatabase> OpenAsync(
        string path,
        CancellationToken cancellationToken = default)
    {
        // A null, empty or whitespace path throws before any directory or connection is created.
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        var directory = Path.GetDirectoryName(Path.GetFullPath(path));

        // A bare file name gives an empty directory, so nothing is created.
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var writer = new WriterLoop(WriterConnectionString(path));

        try
        {
            // Migration runs on the writer loop and is awaited, so mirror.db has its schema before
            // any reader opens.
            var version = await writer
                .RunAsync(connection =>
                {
                    // synchronous=FULL so a committed write survives power
                    // loss; raised before the migration ladder runs.
                    RaiseDurability(connection);
                    // The version returned here becomes SchemaVersionAtOpen.
                    return MigrationLadder.Apply(connection, Steps, DatabaseName);
                }, cancellationToken)
                .ConfigureAwait(false);

            // Readers open ReadOnly, so they are only created after the writer has created and
            // migrated the file.
            var readers = new ReaderPool(ReaderConnectionString(path),
                ReaderConnections);

            return new MirrorDatabase(writer, readers) { SchemaVersionAtOpen = version };
        }
        catch
        {
            // Only the writer exists yet; disposing it stops its loop when durability, migration
            // or cancellation fails.
            writer.Dispose();

            throw;
        }
    }

    /// <summary>
    /// All writes share one writer loop, so they run one at a time in submission order.
    /// </summary>
    internal Task<T> WriteAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        return _writer.RunAsync(work, cancellationToken);
    }

    // Reads go to the shared reader pool, off the writer loop.
    internal Task<T> ReadAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken)
    {
        // Fails fast after Dispose instead of handing work to a disposed pool.
        ObjectDisposedException.ThrowIf(_disposed, this);

        return _readers.RunAsync(work, cancellationToken);
    }

    private static void RaiseDurability(SqliteConnection connection)
    {
        using var command = connection.CreateCommand();

        command.CommandText = "PRAGMA synchronous = FULL;";
        command.ExecuteNonQuery();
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

        // The flag is set first, so repeated Dispose calls return early and new operations throw.
        _disposed = true;

        // Readers go first, then the writer, the reverse of creation at open.
        _readers.Dispose();
        _writer.Dispose();
    }
}
