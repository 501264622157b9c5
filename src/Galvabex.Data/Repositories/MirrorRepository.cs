/*
 * Keeps the mirror table's rows in SQLite and moves them between the wanted, mirrored and declined
 * states. Reads run inside _db.ReadAsync and writes inside _db.WriteAsync, each as a lambda that
 * is handed a connection. Every write method returns 0 for empty input without opening a
 * transaction; otherwise it runs all its statements in one transaction and commits only after the
 * last one. Per-row writes prepare one command and rebind its parameter values for each item,
 * while id-list writes build one command per batch from Sql.Chunks. Declined works as a sink: the
 * upsert and the mirrored promotion skip declined rows, and only UndeclineAtUserRequestAsync moves
 * a row out of that state.
 */
using System.Collections.Immutable;
using System.Data;
using System.Data.Common;
using Galvabex.Data.Model;
using Microsoft.Data.Sqlite;

namespace Galvabex.Data.Repositories;

/// <summary>Reads and transitions <see cref="MirrorEntry"/> rows. All statements are parameterised to
/// avoid SQL injection risk.</summary>
public sealed class MirrorRepository
{
    /// <summary>
    /// Column order here fixes the reader indices used in Map, 0 for id through 8 for declined_at,
    /// so the two must change together.
    /// </summary>
    private const string EntryColumns =
        "id, state, relative_path, size, ntfs_file_id, head_tail, first_wanted, last_present, declined_at";

    /// <summary>
    /// Drops head_tail and declined_at, so the indices shift against EntryColumns: in
    /// AllPlacementsAsync index 5 is first_wanted and 6 is last_present.
    /// </summary>
    private const string PlacementColumns =
        "id, state, relative_path, size, ntfs_file_id, first_wanted, last_present";

    /// <summary>
    /// Every query in this class goes through this database object's ReadAsync or WriteAsync.
    /// </summary>
    private readonly MirrorDatabase _db;

    /// <summary>
    /// Internal, so only code in the same assembly can create a repository.
    /// </summary>
    internal MirrorRepository(MirrorDatabase db)
    {
        _db = db;
    }

    /// <summary>Returns the mirror row for <paramref name="id"/>, or <see langword="null"/> if absent.</summary>
    public Task<MirrorEntry?> FindByIdAsync(string id, CancellationToken cancellationToken = default)
    {
        // Throws before any task is created, so a null id fails at the call site and not inside
        // the returned task.
        ArgumentNullException.ThrowIfNull(id);

        return _db.ReadAsync(connection =>
        {
            using SqliteCommand command = Sql.Command(
                connection,
                null,
                $"SELECT {EntryColumns} FROM mirror WHERE id = $id;");
            // The id is bound as a parameter and never spliced into the SQL text.
            Sql.Bind(command, "$id", id);
            using SqliteDataReader reader = command.ExecuteReader();
            // Reads at most one row. Because the upsert's ON CONFLICT(id) needs id to be unique,
            // at most one row can match anyway.
            return reader.Read() ? Map(reader) : null;
        }, cancellationToken);
    }

    /// <summary>The placement of every row: every file on every device.</summary>
    public Task<IReadOnlyList<MirrorPlacement>> AllPlacementsAsync(CancellationToken cancellationToken = default)
    {
        // The cast at the end makes the lambda's result type IReadOnlyList so that it matches the
        // method's declared Task type.
        return _db.ReadAsync(connection =>
        {
            // The capacity is only a starting size, and the list grows past 1024 as needed.
            List<MirrorPlacement> placements = new(capacity: 1024);
            using SqliteCommand command = Sql.Command(
                connection,
                null,
                $"SELECT {PlacementColumns} FROM mirror;");
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                // Each nullable column is checked with IsDBNull before it is read. first_wanted is
                // the one value read without that check.
                placements.Add(
                    new MirrorPlacement(
                        reader.GetString(0), // id
                        MirrorStates.FromDbValue(reader.GetString(1)),
                        reader.IsDBNull(2) ? null : reader.GetString(2),
                        reader.IsDBNull(3) ? null : reader.GetInt64(3),
                        reader.IsDBNull(4) ? null : reader.GetString(4),
                        reader.GetInt64(5), // first_wanted
                        reader.IsDBNull(6) ? null : reader.GetInt64(6)));
            }

            // Without this cast the lambda would be inferred as returning List, and the task type
            // would not match the return type.
            return (IReadOnlyList<MirrorPlacement>)placements;
        }, cancellationToken);
    }

    /// <summary>
    /// Upserts the given rows: inserts any that don't exist, merges non-null values into any that
    /// do (declined rows are left alone). Everything is applied in one atomic SQLite transaction.
    /// </summary>
    /// <returns>The number of rows inserted or changed.</returns>
    public Task<int> UpsertAsync(IReadOnlyList<MirrorEntry> entries, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(entries);

        // The empty-list check sits inside the write lambda, so an empty call still goes through
        // WriteAsync but opens no transaction.
        return _db.WriteAsync(connection =>
        {
            if (entries.Count == 0)
            {
                return 0;
            }

            using SqliteTransaction transaction = connection.BeginTransaction();
            using SqliteCommand command = Sql.Command(
                connection,
                transaction,
                """
INSERT INTO mirror (id, state, relative_path, size, ntfs_file_id, head_tail, first_wanted, last_present, declined_at)
VALUES (
    $id, $state, $relative_path, $size, $ntfs_file_id, $head_tail,
    $first_wanted, $last_present, $declined_at
)
ON CONFLICT(id) DO UPDATE SET
    state         = excluded.state,
    relative_path = COALESCE(excluded.relative_path, mirror.relative_path),
    size          = COALESCE(excluded.size, mirror.size),
    ntfs_file_id  = COALESCE(excluded.ntfs_file_id, mirror.ntfs_file_id),
    head_tail     = COALESCE(excluded.head_tail, mirror.head_tail),
    last_present  = COALESCE(excluded.last_present, mirror.last_present)
WHERE mirror.state <> $declined;
""");
            // The parameters are created once and reused. Each loop pass only replaces their Value
            // before running the prepared statement.
            SqliteParameter id = command.Parameters.Add("$id", SqliteType.Text);
            SqliteParameter state = command.Parameters.Add("$state", SqliteType.Text);
            SqliteParameter relativePath = command.Parameters.Add("$relative_path", SqliteType.Text);
            SqliteParameter size = command.Parameters.Add("$size", SqliteType.Integer);
            SqliteParameter ntfsFileId = command.Parameters.Add("$ntfs_file_id", SqliteType.Text);
            SqliteParameter headTail = command.Parameters.Add("$head_tail", SqliteType.Blob);
            SqliteParameter firstWanted = command.Parameters.Add("$first_wanted", SqliteType.Integer);
            SqliteParameter lastPresent = command.Parameters.Add("$last_present", SqliteType.Integer);
            // This binds $declined_at, the value inserted into declined_at for new rows. It is
            // separate from $declined, which the WHERE clause compares state against.
            SqliteParameter declined = command.Parameters.Add("$declined_at", SqliteType.Integer);
            // Supplies $declined for WHERE mirror.state <> $declined. On conflict with a declined
            // row the update is skipped and ExecuteNonQuery returns 0.
            BindDeclined(command);
            // Prepared once before the loop because the same SQL runs for every entry.
            command.Prepare();

            // Counts statements that inserted or updated a row. Skipped declined rows add 0, so
            // the total can be less than entries.Count.
            int changed = 0;
            foreach (MirrorEntry entry in entries)
            {
                id.Value = entry.Id;
                state.Value = MirrorStates.ToDbValue(entry.State);
                // Null fields are sent as DBNull, and on conflict COALESCE then keeps the stored
                // value. For example, an incoming null path with size 10 leaves 'a/b' in place and
                // sets size to 10.
                relativePath.Value = (object?)entry.RelativePath ?? DBNull.Value;
                size.Value = (object?)entry.Size ?? DBNull.Value;
                ntfsFileId.Value = entry.NtfsFileId ?? (object)DBNull.Value;
                headTail.Value = entry.HeadTail ?? (object)DBNull.Value;
                // first_wanted, like declined_at, is in the INSERT list only and not in the DO
                // UPDATE SET list, so an existing row keeps its first_wanted. state, however, is
                // always overwritten.
                firstWanted.Value = entry.FirstWantedMillis;
                lastPresent.Value = (object?)entry.LastPresentMillis ?? DBNull.Value;
                declined.Value = (object?)entry.DeclinedAtMillis ?? DBNull.Value;
                // If this throws, Commit is never reached and disposing the open transaction rolls
                // back the rows already written in this call.
                changed += command.ExecuteNonQuery();
            }

            transaction.Commit();
            return changed;
        }, cancellationToken);
    }

    /// <summary>
    /// Promotes rows to <see cref="MirrorState.Mirrored"/> after a file write. Only
    /// <c>wanted</c> and <c>mirrored</c> rows move; <c>declined</c> is final, so a declined id that
    /// happens to be published again stays declined.
    /// </summary>
    /// <returns>The number of rows promoted.</returns>
    public Task<int> MarkMirroredAsync(
        IReadOnlyList<MirrorPublication> published,
        long nowMillis,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(published);

        return _db.WriteAsync(connection =>
        {
            if (published.Count == 0)
            {
                return 0;
            }

            using SqliteTransaction transaction = connection.BeginTransaction();
            using SqliteCommand command = Sql.Command(
                connection,
                transaction,
                """
UPDATE mirror SET
    state         = $mirrored,
    relative_path = $relative_path,
    size          = $size,
    ntfs_file_id  = COALESCE($ntfs_file_id, ntfs_file_id),
    head_tail     = COALESCE($head_tail, head_tail),
    last_present  = $now
WHERE id = $id AND state <> $declined;
""");
            SqliteParameter id = command.Parameters.Add("$id", SqliteType.Text);
            SqliteParameter relativePath = command.Parameters.Add("$relative_path", SqliteType.Text);
            SqliteParameter size = command.Parameters.Add("$size", SqliteType.Integer);
            SqliteParameter ntfsFileId = command.Parameters.Add("$ntfs_file_id", SqliteType.Text);
            SqliteParameter headTail = command.Parameters.Add("$head_tail", SqliteType.Blob);
            // These values are the same for the whole batch, so they are bound once outside the
            // loop.
            Sql.Bind(command, "$now", nowMillis);
            Sql.Bind(command, "$mirrored", MirrorStates.ToDbValue(MirrorState.Mirrored));
            BindDeclined(command);
            command.Prepare();

            int changed = 0;
            foreach (MirrorPublication publication in published)
            {
                // This is a plain UPDATE: an id with no row matches nothing, adds 0, and creates
                // no row.
                id.Value = publication.Id;
                // relative_path and size are always replaced, while a null NtfsFileId or HeadTail
                // keeps the stored value through COALESCE.
                relativePath.Value = publication.RelativePath;
                size.Value = publication.Size;
                ntfsFileId.Value = publication.NtfsFileId ?? (object)DBNull.Value;
                headTail.Value = publication.HeadTail ?? (object)DBNull.Value;
                changed += command.ExecuteNonQuery();
            }

            transaction.Commit();
            return changed;
        }, cancellationToken);
    }

    /// <summary>
    /// Finalises a delete: state becomes <see cref="MirrorState.Declined"/>,
    /// <c>declined_at</c> is fixed, and the file columns are cleared —
    /// the file no longer exists, so it must not look like it survives.
    /// </summary>
    /// <returns>The number of rows changed.</returns>
    public Task<int> MarkDeclinedAsync(
        IReadOnlyList<string> ids,
        long nowMillis,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ids);

        return _db.WriteAsync(connection =>
        {
            if (ids.Count == 0)
            {
                return 0;
            }

            using SqliteTransaction transaction = connection.BeginTransaction();
            int changed = 0;
            // All batches share one transaction, so either every batch's update is committed or
            // none is.
            foreach (IReadOnlyList<string> batch in Sql.Chunks(ids))
            {
                using SqliteCommand command = connection.CreateCommand();
                command.Transaction = transaction;
                // The returned text is placed inside IN (...) in the statement below.
                string inList = Sql.BindList(command, batch);
                // COALESCE(declined_at, $now) keeps the first decline time. Declining a row twice
                // leaves its original timestamp, but the row is still counted in changed.
                Sql.Bind(command, "$now", nowMillis);
                BindDeclined(command);
                command.CommandText = $"""
UPDATE mirror SET
    state         = $declined,
    declined_at   = COALESCE(declined_at, $now),
    relative_path = NULL,
    size          = NULL,
    ntfs_file_id  = NULL,
    head_tail     = NULL
WHERE id IN ({inList});
""";
                // There is no state filter, so a wanted, mirrored or already declined row moves to
                // declined and is counted.
                changed += command.ExecuteNonQuery();
            }

            transaction.Commit();
            return changed;
        }, cancellationToken);
    }

    /// <summary>
    /// Returns mirrored rows to <see cref="MirrorState.Wanted"/> on the user's say-so, clearing
    /// their file bookkeeping. Explicit request only.
    /// </summary>
    /// <returns>The number of rows changed.</returns>
    public Task<int> RewantAtUserRequestAsync(
        IReadOnlyList<string> ids,
        long nowMillis,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ids);

        return _db.WriteAsync(connection =>
        {
            if (ids.Count == 0)
            {
                return 0;
            }

            using SqliteTransaction transaction = connection.BeginTransaction();
            int changed = 0;
            // Only rows currently mirrored match. Wanted, declined and unknown ids are left as
            // they are and add 0.
            foreach (IReadOnlyList<string> batch in Sql.Chunks(ids))
            {
                using SqliteCommand command = connection.CreateCommand();
                command.Transaction = transaction;
                string inList = Sql.BindList(command, batch);
                Sql.Bind(command, "$now", nowMillis);
                Sql.Bind(command, "$wanted", MirrorStates.ToDbValue(MirrorState.Wanted));
                Sql.Bind(command, "$mirrored", MirrorStates.ToDbValue(MirrorState.Mirrored));
                // size is not in this SET list, so it keeps its value while the path, file id,
                // head_tail and last_present are cleared. first_wanted restarts at $now.
                command.CommandText = $"""
UPDATE mirror SET
    state         = $wanted,
    relative_path = NULL,
    ntfs_file_id  = NULL,
    head_tail     = NULL,
    last_present  = NULL,
    first_wanted  = $now
WHERE id IN ({inList}) AND state = $mirrored;
""";
                changed += command.ExecuteNonQuery();
            }

            transaction.Commit();
            return changed;
        }, cancellationToken);
    }

    /// <summary>Returns declined rows to <see cref="MirrorState.Wanted"/>. Explicit request only.</summary>
    /// <returns>The number of rows changed.</returns>
    public Task<int> UndeclineAtUserRequestAsync(
        IReadOnlyList<string> ids,
        long nowMillis,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ids);

        return _db.WriteAsync(connection =>
        {
            if (ids.Count == 0)
            {
                return 0;
            }

            using SqliteTransaction transaction = connection.BeginTransaction();
            int changed = 0;
            // Only declined rows match, so this is the single path in this class that takes a row
            // out of the declined state.
            foreach (IReadOnlyList<string> batch in Sql.Chunks(ids))
            {
                using SqliteCommand command = connection.CreateCommand();
                command.Transaction = transaction;
                string inList = Sql.BindList(command, batch);
                Sql.Bind(command, "$now", nowMillis);
                Sql.Bind(command, "$wanted", MirrorStates.ToDbValue(MirrorState.Wanted));
                BindDeclined(command);
                // Clears declined_at and last_present and restarts first_wanted. The file columns
                // are not touched here.
                command.CommandText = $"""
UPDATE mirror SET
    state        = $wanted,
    first_wanted = $now,
    last_present = NULL,
    declined_at  = NULL
WHERE id IN ({inList}) AND state = $declined;
""";
                changed += command.ExecuteNonQuery();
            }

            transaction.Commit();
            return changed;
        }, cancellationToken);
    }

    /// <summary>Per-state counts; every state appears, including zero.</summary>
    public Task<IReadOnlyDictionary<MirrorState, int>> CountByStateAsync(CancellationToken cancellationToken = default)
    {
        // The cast at the end exposes the dictionary as read-only and matches the method's
        // declared task type.
        return _db.ReadAsync(connection =>
        {
            Dictionary<MirrorState, int> counts = new();
            // Pre-filling with zero keeps every enum member present. GROUP BY returns no row for a
            // state that has no rows, so for example a table with no declined rows still reports
            // declined as 0.
            foreach (MirrorState state in Enum.GetValues<MirrorState>())
            {
                counts[state] = 0; // make sure they're there, always
            }

            using SqliteCommand command = Sql.Command(connection, null, "SELECT state, COUNT(*) FROM mirror GROUP BY state;");
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                // Overwrites the pre-filled zero for each state found. Convert.ToInt32 throws
                // OverflowException for a count above int.MaxValue.
                counts[MirrorStates.FromDbValue(reader.GetString(0))] = Convert.ToInt32(reader.GetInt64(1), System.Globalization.CultureInfo.InvariantCulture);
            }

            return (IReadOnlyDictionary<MirrorState, int>)counts;
        }, cancellationToken);
    }

    /// <summary>Binds the declined state's database value to <c>$declined</c>.</summary>
    private static void BindDeclined(SqliteCommand command)
    {
        // Each of the three methods that filter on the declined state calls this helper, so they
        // all compare against one database value.
        Sql.Bind(command, "$declined", MirrorStates.ToDbValue(MirrorState.Declined));
    }

    /// <summary>
    /// Indices follow EntryColumns. The head_tail BLOB comes back from GetValue as a byte array.
    /// </summary>
    private static MirrorEntry Map(SqliteDataReader reader)
    {
        return new MirrorEntry
        {
            Id = reader.GetString(0),
            State = MirrorStates.FromDbValue(reader.GetString(1)),
            RelativePath = reader.IsDBNull(2) ? null : reader.GetString(2),
            Size = reader.IsDBNull(3) ? null : reader.GetInt64(3),
            NtfsFileId = reader.IsDBNull(4) ? null : reader.GetString(4),
            HeadTail = reader.IsDBNull(5) ? null : (byte[])reader.GetValue(5),
            FirstWantedMillis = reader.GetInt64(6),
            LastPresentMillis = reader.IsDBNull(7) ? null : reader.GetInt64(7),
            DeclinedAtMillis = reader.IsDBNull(8) ? null : reader.GetInt64(8),
        };
    }
}
