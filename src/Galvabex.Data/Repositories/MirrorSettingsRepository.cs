using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Galvabex.Data.Repositories;

/// <summary>Reads and writes settings key/value pairs. All statements are parameterised to avoid SQL injection risk.</summary>
public sealed class MirrorSettingsRepository
{
    private readonly MirrorDatabase _db;

    internal MirrorSettingsRepository(MirrorDatabase db)
    {
        _db = db;
    }

    /// <summary>Returns the value for <paramref name="key"/>, or <see langword="null"/> if not set.</summary>
    public Task<string?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);

        return _db.ReadAsync(connection =>
        {
            using SqliteCommand command = Sql.Command(connection, null, "SELECT value FROM settings WHERE key = $key;");
            Sql.Bind(command, "$key", key);
            // ExecuteScalar returns null when the key is missing, and the as cast also turns a
            // non-text stored value into null.
            return command.ExecuteScalar() as string;
        }, cancellationToken);
    }

    /// <summary>Inserts or updates the value for <paramref name="key"/>.</summary>
    public Task SetAsync(string key, string value, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        ArgumentNullException.ThrowIfNull(value);

        // WriteAsync needs a result type; object? with null stands in for no result.
        return _db.WriteAsync<object?>(connection =>
        {
            using SqliteCommand command = Sql.Command(connection, null,
                "INSERT INTO settings (key, value) VALUES ($key, $value)\n"
                + "ON CONFLICT(key) DO UPDATE SET value = excluded.value;");
            Sql.Bind(command, "$key", key);
            Sql.Bind(command, "$value", value);
            command.ExecuteNonQuery();
            return null;
        }, cancellationToken);
    }

    /// <summary>Stored as text, parsed as a 64-bit integer.</summary>
    public async Task<long?> GetInt64Async(string key, CancellationToken cancellationToken = default)
    {
        string? value = await GetAsync(key, cancellationToken).ConfigureAwait(false);
        // Unparseable or out-of-range text returns null, the same as an unset key, so a corrupt
        // value is indistinguishable from a missing one. NumberStyles.Integer allows surrounding
        // whitespace and a leading sign, e.g. " -42" parses to -42.
        return value is not null && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long parsed)
            ? parsed
            : null;
    }

    /// <summary>Stored as text, same as <see cref="GetInt64Async"/>.</summary>
    public Task SetInt64Async(string key, long value, CancellationToken cancellationToken = default)
    {
        // Invariant culture keeps the text round-trippable with GetInt64Async, e.g. -1234 is
        // stored as "-1234" with no group separators.
        return SetAsync(key, value.ToString(CultureInfo.InvariantCulture), cancellationToken);
    }
}
