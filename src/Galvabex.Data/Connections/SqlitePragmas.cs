using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Galvabex.Data.Connections;

/// <summary>
/// Per-connection pragmas. They are not database-wide — each connection this
/// phase opens applies its own set, and the writer and the readers do not
/// share one.
/// </summary>
internal static class SqlitePragmas
{
    /// <summary>
    /// Five seconds: long enough to ride out a checkpoint the writer just ran,
    /// short enough that a genuine lock problem surfaces as an error rather
    /// than a hang that looks like a frozen UI.
    /// </summary>
    private const int BusyTimeoutMs = 5_000;

    /// <summary>
    /// The writer loop's connection: WAL, durability tuned for it, and the
    /// checks that must fail here rather than at a confusing distance.
    /// </summary>
    internal static void ConfigureWriter(SqliteConnection connection)
    {
        // journal_mode returns the mode actually in effect; asking and not
        // reading the answer is how a database quietly stays in another mode.
        var mode = Scalar(connection, "PRAGMA journal_mode = WAL;");
        // A database that reports any mode other than "wal" is refused here, before the writer
        // uses it.
        if (!string.Equals(mode, "wal", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                $"Could not put the database into WAL mode; SQLite reports '{mode}'. " +
                "Readers and the writer would block each other, which is not a mode this app is designed for.");
        }

        // NORMAL in WAL: a power loss cannot corrupt the database, and can at
        // worst drop the most recent transactions. The only mode that also
        // withstands a full OS crash is FULL, at an fsync per commit.
        Execute(connection, "PRAGMA synchronous = NORMAL;");
        // Foreign keys are enforced per connection, and only the writer needs them; readers are
        // query_only.
        Execute(connection, "PRAGMA foreign_keys = ON;");
        Execute(connection, "PRAGMA busy_timeout = " + BusyTimeoutMs.ToString(CultureInfo.InvariantCulture) + ";");
    }

    /// <summary>
    /// A reader's connection. WAL and synchronous are database-wide and already
    /// set by the writer; a reader only needs its own lock tolerance and no
    /// ability to write.
    /// </summary>
    internal static void ConfigureReader(SqliteConnection connection)
    {
        // query_only makes any write through a pooled connection fail, so every change has to go
        // through the writer.
        Execute(connection, "PRAGMA query_only = 1;");
        Execute(connection, "PRAGMA busy_timeout = " + BusyTimeoutMs.ToString(CultureInfo.InvariantCulture) + ";");
    }

    private static void Execute(SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    private static string? Scalar(SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        return command.ExecuteScalar() as string;
    }
}
