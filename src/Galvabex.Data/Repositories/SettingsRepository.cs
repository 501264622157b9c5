/*
 * Stores string values by string key in a SQLite settings table, sending reads through the store's
 * ReadAsync and writes through WriteAsync, each handing a connection to a callback. Single-key
 * calls bind one named parameter. Batch calls split their key lists with Sql.Chunks and expand
 * each chunk into positional placeholders with Sql.BindList. Batch writes and deletes run inside
 * one transaction that commits only after every statement succeeds. The Int64 helpers sit on top
 * of the string accessors and store numbers as invariant-culture text.
 */
using System.Collections.Generic;
using System.Globalization;
using Galvabex.Data.Connections;
using Microsoft.Data.Sqlite;

namespace Galvabex.Data.Repositories;

/// <summary>
/// Local key/value settings, stored as text in the <c>settings</c> table. Integer accessors
/// below store their values as invariant-culture decimal text.
/// </summary>
public sealed class SettingsRepository
{
    /// <summary>
    /// Every query runs inside a callback passed to this store, which supplies the connection.
    /// </summary>
    private readonly ISqliteStore _db;

    internal SettingsRepository(ISqliteStore db) => _db = db;

    /// <summary>Return the stored value for <paramref name="key"/>, or null if the key is absent.</summary>
    public Task<string?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        return _db.ReadAsync<string?>(connection =>
        {
            using SqliteCommand command = Sql.Command(connection, null, "SELECT value FROM settings WHERE key = $key;");
            Sql.Bind(command, "$key", key);
            // ExecuteScalar yields null when no row matches, and the as-cast also maps a NULL or
            // non-text stored value to null.
            return command.ExecuteScalar() as string;
        }, cancellationToken);
    }

    public Task<IReadOnlyDictionary<string, string>> GetManyAsync(IReadOnlyList<string> keys, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(keys);
        // An empty key list returns an empty dictionary without calling the store.
        if (keys.Count == 0)
        {
            return Task.FromResult<IReadOnlyDictionary<string, string>>(
                new Dictionary<string, string>(StringComparer.Ordinal));
        }
        return _db.ReadAsync<IReadOnlyDictionary<string, string>>(connection =>
        {
            // Lookups on the returned dictionary are ordinal and case-sensitive. Keys with no row
            // are simply absent.
            Dictionary<string, string> results = new(StringComparer.Ordinal);
            // Each chunk holds at most Sql.MaxBoundIds (500) keys, so 1200 keys run as three
            // queries of 500, 500 and 200, all merged into one result.
            foreach (IReadOnlyList<string> chunk in Sql.Chunks(keys))
            {
                using SqliteCommand command = Sql.Command(connection, null, "SELECT key, value FROM settings;");
                // The command must exist before this line because BindList adds $p0, $p1, …
                // parameters to it and returns their joined names. The preset text is overwritten
                // here. Each chunk gets a fresh command, so the parameter names restart at $p0.
                command.CommandText = "SELECT key, value FROM settings WHERE key IN (" + Sql.BindList(command, chunk) + ");";
                using SqliteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Indexed assignment means a key listed twice in the input yields one entry
                    // instead of throwing.
                    results[reader.GetString(0)] = reader.GetString(1);
                }
            }
            return results;
        }, cancellationToken);
    }

    /// <summary>Insert or replace a single key.</summary>
    public Task SetAsync(string key, string value, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        // The value may be an empty string but not null.
        ArgumentNullException.ThrowIfNull(value);
        // WriteAsync needs a result type, so the callback returns a null placeholder.
        return _db.WriteAsync<object?>(connection =>
        {
            using SqliteCommand command = Sql.Command(connection, null, """
                INSERT INTO settings (key, value) VALUES ($key, $value)
                ON CONFLICT(key) DO UPDATE SET value = excluded.value;
                """);
            Sql.Bind(command, "$key", key);
            Sql.Bind(command, "$value", value);
            command.ExecuteNonQuery();
            return null;
        }, cancellationToken);
    }

    /// <summary>Insert or replace a whole batch of keys in a single transaction.</summary>
    public Task SetManyAsync(IReadOnlyList<KeyValuePair<string, string>> pairs, CancellationToken cancellationToken = default)
    {
        // A null list throws at once. The empty-list check sits inside the write callback, so an
        // empty batch still goes through WriteAsync but opens no transaction.
        ArgumentNullException.ThrowIfNull(pairs);
        return _db.WriteAsync<object?>(
            connection =>
            {
                if (pairs.Count == 0)
                {
                    return null;
                }
                using SqliteTransaction transaction = connection.BeginTransaction();
                using SqliteCommand command = Sql.Command(connection, transaction, """
                    INSERT INTO settings (key, value) VALUES ($key, $value)
                    ON CONFLICT(key) DO UPDATE SET value = excluded.value;
                    """);
                SqliteParameter keyParameter = command.Parameters.Add("$key", SqliteType.Text);
                SqliteParameter valueParameter = command.Parameters.Add("$value", SqliteType.Text);
                // A single prepared command serves the whole batch, and each pair only replaces
                // the two parameter values.
                command.Prepare();
                foreach (KeyValuePair<string, string> pair in pairs)
                {
                    // Pairs are validated inside the transaction. A bad pair partway through
                    // throws before Commit, and disposing the uncommitted transaction rolls back
                    // the rows already written.
                    ArgumentException.ThrowIfNullOrEmpty(pair.Key);
                    ArgumentNullException.ThrowIfNull(pair.Value);
                    keyParameter.Value = pair.Key;
                    valueParameter.Value = pair.Value;
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
                return null;
            },
            cancellationToken);
    }

    /// <summary>
    /// Insert or replace a whole batch of keys, each written as invariant-culture integer text,
    /// in a single transaction.
    /// </summary>
    public Task SetManyInt64Async(IReadOnlyList<KeyValuePair<string, long>> pairs, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(pairs);
        KeyValuePair<string, string>[] encoded = new KeyValuePair<string, string>[pairs.Count];
        for (int i = 0; i < pairs.Count; i++)
        {
            // Values are converted before any write, e.g. -42 becomes "-42" whatever the current
            // culture.
            encoded[i] = new KeyValuePair<string, string>(pairs[i].Key, pairs[i].Value.ToString(CultureInfo.InvariantCulture));
        }
        return SetManyAsync(encoded, cancellationToken);
    }

    /// <summary>Bulk delete in a single transaction.</summary>
    public Task RemoveManyAsync(IReadOnlyList<string> keys, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(keys);
        return _db.WriteAsync<object?>(connection =>
        {
            if (keys.Count == 0)
            {
                return null;
            }
            using SqliteTransaction transaction = connection.BeginTransaction();
            // All chunks share one transaction, so either every delete commits or none does.
            foreach (IReadOnlyList<string> chunk in Sql.Chunks(keys))
            {
                using SqliteCommand command = Sql.Command(connection, transaction, "SELECT 1;");
                // The placeholder text is replaced once BindList has added this chunk's
                // parameters.
                command.CommandText = "DELETE FROM settings WHERE key IN (" + Sql.BindList(command, chunk) + ");";
                command.ExecuteNonQuery();
            }
            transaction.Commit();
            return null;
        }, cancellationToken);
    }

    /// <summary>
    /// Removing a key that is not stored deletes zero rows and raises no error.
    /// </summary>
    public Task RemoveAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        return _db.WriteAsync<object?>(connection =>
        {
            using SqliteCommand command = Sql.Command(connection, null, "DELETE FROM settings WHERE key = $key;");
            Sql.Bind(command, "$key", key);
            command.ExecuteNonQuery();
            return null;
        }, cancellationToken);
    }

    /// <summary>
    /// Read a key's stored text as an int64. Null when the key is absent or its value is not a
    /// valid invariant-culture integer.
    /// </summary>
    public async Task<long?> GetInt64Async(string key, CancellationToken cancellationToken = default)
    {
        string? value = await GetAsync(key, cancellationToken).ConfigureAwait(false);
        if (value is null)
        {
            return null;
        }
        // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 123 " gives
        // 123. Text such as "12.5" or "abc", or a number outside the long range, fails TryParse
        // and gives null.
        return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long parsed) ? parsed : null;
    }

    /// <summary>Insert or replace a key with an int64 written as invariant-culture integer text.</summary>
    public Task SetInt64Async(string key, long value, CancellationToken cancellationToken = default) =>
        SetAsync(key, value.ToString(CultureInfo.InvariantCulture), cancellationToken);
}
