/*
 * Records and reads deleted channel-message links in the GalvabexDatabase store. RecordAsync runs
 * on its writer loop, inserting every link and purging rows past the retention window in one
 * transaction. AllAsync and CountAsync run on its reader pool. Timestamps are caller-supplied
 * milliseconds, so the trim cutoff follows whatever clock the caller passes.
 */
using System.Globalization;

using Galvabex.Data.Connections;
using Galvabex.Data.Model;

using Microsoft.Data.Sqlite;

namespace Galvabex.Data.Repositories;

// The deletion journal: message ids of remotely deleted channel messages,
// so later sync deltas do not resurrect them.
public sealed class DeletionJournal
{
    // How long journal entries are kept.
    public static readonly TimeSpan Keep = TimeSpan.FromDays(30);

    /// <summary>
    /// Tied to GalvabexDatabase: writes go through its single writer loop and reads through its
    /// reader pool.
    /// </summary>
    private readonly GalvabexDatabase _db;

    internal DeletionJournal(GalvabexDatabase db) => _db = db;

    // Journals the deleted set and trims expired entries. Returns the number
    // of entries inserted.
    public Task<int> RecordAsync(
        IReadOnlyList<ChannelLink> deleted,
        long nowMillis,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(deleted);

        return _db.WriteAsync(connection =>
        {
            // An empty list returns 0 before any transaction opens, so no trim runs on that call.
            if (deleted.Count == 0)
            {
                return 0;
            }

            // Inserts and trim share one transaction, so they commit together or not at all.
            using var transaction = connection.BeginTransaction();

            // A row that conflicts with an existing one is replaced with the new deleted_at
            // instead of failing, and still counts as one change.
            using var insert = Sql.Command(connection, transaction,
                """
                INSERT OR REPLACE INTO channel_deletions (message_id, id, deleted_at)
                VALUES ($message_id, $id, $deleted_at);
                """);

            var messageIdParameter = insert.Parameters.Add("$message_id", SqliteType.Integer);
            var idParameter = insert.Parameters.Add("$id", SqliteType.Text);

            Sql.Bind(insert, "$deleted_at", nowMillis);

            // Prepared once, re-bound per delete.
            insert.Prepare();

            var inserted = 0;

            foreach (var link in deleted)
            {
                messageIdParameter.Value = link.MessageId;
                idParameter.Value = link.Id;

                inserted += insert.ExecuteNonQuery();
            }

            using var trim = Sql.Command(connection, transaction,
                "DELETE FROM channel_deletions WHERE deleted_at < $before;");

            // Example: nowMillis 3,000,000,000 minus 30 days (2,592,000,000 ms) gives a cutoff of
            // 408,000,000. Rows just inserted carry nowMillis, so they always survive the trim.
            Sql.Bind(trim, "$before", nowMillis - (long)Keep.TotalMilliseconds);
            trim.ExecuteNonQuery();

            transaction.Commit();

            return inserted;
        }, cancellationToken);
    }

    public Task<IReadOnlyList<ChannelLink>> AllAsync(
        CancellationToken cancellationToken = default) =>
        _db.ReadAsync<IReadOnlyList<ChannelLink>>(connection =>
        {
            var links = new List<ChannelLink>(64);

            using var command = Sql.Command(connection, null,
                "SELECT id, message_id FROM channel_deletions;");

            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                // Columns are selected as id then message_id to match the ChannelLink argument
                // order.
                links.Add(new ChannelLink(reader.GetString(0), reader.GetInt64(1)));
            }

            return links;
        }, cancellationToken);

    public Task<int> CountAsync(CancellationToken cancellationToken = default) =>
        _db.ReadAsync(connection =>
        {
            using var command = Sql.Command(connection, null,
                "SELECT COUNT(*) FROM channel_deletions;");

            // COUNT(*) comes back as a 64-bit integer, so it is converted to int.
            return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
        }, cancellationToken);
}
