using Microsoft.Data.Sqlite;

namespace Galvabex.Data.Connections;

/// <summary>
/// Both members take the same delegate shape, so a single query can run on either side.
/// </summary>
internal interface ISqliteStore
{
    /// <summary>Every storage call writes through here — the single writer.</summary>
    Task<T> WriteAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken);

    /// <summary>All reads go through here — the bounded pool.</summary>
    Task<T> ReadAsync<T>(
        Func<SqliteConnection, T> work,
        CancellationToken cancellationToken);
}
