namespace Galvabex.Data.Repositories;

using Microsoft.Data.Sqlite;

using Galvabex.Data.Model;

/// <summary>The media-domain access surface: flat media-row queries, the merge, the worker's batches and pagination. Every
/// read runs off the UI thread ("Data on a background thread"); the spine is shared by every range query and read once.</summary>
public sealed class MediaRepository
{
    /// <summary>
    /// FeedOrder is the one sort shared by windows and positions. id DESC makes the order total
    /// when created_at values tie.
    /// </summary>
    private const string FeedOrder = "ORDER BY created_at DESC, id DESC";
    /// <summary>
    /// Map reads these columns by ordinal, so any reordering here must also be made in Map.
    /// </summary>
    private const string RowColumns = "rowid, id, filename, created_at, caption_date, size, mime_type, type, message_id, remote_file_id, message_kind, width, height, duration_seconds, minithumb, preview_path, cloud_gone";

    private readonly GalvabexDatabase _db;

    internal MediaRepository(GalvabexDatabase db) => _db = db;

    /// <summary>The spine: row identity only, strict feed order, never paged. Read once per range query; the pages slice it.</summary>
    public Task<MediaSpine> LoadSpineAsync(CancellationToken cancellationToken = default) =>
        _db.ReadAsync(static connection =>
        {
            // Three parallel lists with one entry per row. Index i in each list describes the same
            // row, and the arrays keep that alignment.
            var createdAt = new List<long>(1024);
            var rowIds = new List<long>(1024);
            var ids = new List<string>(1024);
            using var command = Sql.Command(connection, null,
                "SELECT created_at, rowid, id FROM media ORDER BY created_at DESC, id DESC;");
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                createdAt.Add(reader.GetInt64(0));
                rowIds.Add(reader.GetInt64(1));
                ids.Add(reader.GetString(2));
            }

            // An empty table always returns the shared Empty spine rather than three zero-length
            // arrays.
            return createdAt.Count == 0 ? MediaSpine.Empty : new MediaSpine(createdAt.ToArray(), rowIds.ToArray(), ids.ToArray());
        }, cancellationToken);

    /// <summary>One sorted window of rows, ordered LIMIT/OFFSET, indexed for both directions.</summary>
    public Task<IReadOnlyList<MediaRow>> FetchWindowAsync(int offset, int limit, CancellationToken cancellationToken = default)
    {
        // Negative values are rejected before the query because SQLite treats a negative LIMIT as
        // unbounded.
        ArgumentOutOfRangeException.ThrowIfNegative(offset);
        ArgumentOutOfRangeException.ThrowIfNegative(limit);

        return _db.ReadAsync(connection =>
        {
            using var command = Sql.Command(connection, null,
                $"SELECT {RowColumns} FROM media {FeedOrder} LIMIT $limit OFFSET $offset;");
            Sql.Bind(command, "$limit", limit);
            Sql.Bind(command, "$offset", offset);
            using var reader = command.ExecuteReader();
            // The capacity is the requested limit even when fewer rows exist. A very large limit
            // allocates up front.
            var rows = new List<MediaRow>(limit);
            while (reader.Read())
                rows.Add(Map(reader));
            return (IReadOnlyList<MediaRow>)rows;
        }, cancellationToken);
    }

    /// <summary>The global feed index of an id — rank by the feed order — or null when absent. A type filter's index is a spine
    /// lookup instead, on the caller's side.</summary>
    public Task<int?> PositionOfAsync(string id, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(id);

        return _db.ReadAsync<int?>(connection =>
        {
            // The rank is the number of rows that sort ahead of the id under FeedOrder: a later
            // created_at, or the same created_at with a greater id, because the tie-break is id
            // DESC. For rows (5,"b"), (5,"a"), (3,"c"), the position of "a" is 1 and of "c" is 2.
            // Any change to FeedOrder must be mirrored in this predicate.
            using var command = Sql.Command(connection, null, """
                SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM media WHERE id = $id) THEN NULL ELSE (
                    SELECT COUNT(*) FROM media WHERE
                        created_at > (SELECT created_at FROM media WHERE id = $id) OR
                        (created_at = (SELECT created_at FROM media WHERE id = $id) AND id > $id)
                ) END;
                """);
            Sql.Bind(command, "$id", id);
            var value = command.ExecuteScalar();
            // COUNT(*) never yields NULL, so a NULL here can only come from the NOT EXISTS branch:
            // an id that is absent maps to null, never to position 0.
            return value is null or DBNull ? null : Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
        }, cancellationToken);
    }

    public Task<int> CountAsync(CancellationToken cancellationToken = default) =>
        _db.ReadAsync(static connection =>
        {
            using var command = Sql.Command(connection, null, "SELECT COUNT(*) FROM media;");
            return Convert.ToInt32(command.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture);
        }, cancellationToken);

    /// <summary>Type and size only, no ordering: the per-type counts and sizes are computed over the entire table. The type vocabulary and
    /// the cloud-gone working set are derived from this one scan rather than queried separately — one of the library's three array scans.</summary>
    public Task<IReadOnlyList<MediaSize>> SizesAsync(CancellationToken cancellationToken = default) =>
        _db.ReadAsync(static connection =>
        {
            using var command = Sql.Command(connection, null, "SELECT id, type, size, cloud_gone FROM media;");
            using var reader = command.ExecuteReader();
            var result = new List<MediaSize>(1024);
            while (reader.Read())
                result.Add(new MediaSize(reader.GetString(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetInt64(2), reader.GetInt64(3) != 0));
            return (IReadOnlyList<MediaSize>)result;
        }, cancellationToken);

    /// <summary>The full row at an id, or null — the detail view's read, and the library's single selective query.</summary>
    public Task<MediaRow?> FindByIdAsync(string id, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(id);

        return _db.ReadAsync(connection =>
        {
            using var command = Sql.Command(connection, null,
                $"SELECT {RowColumns} FROM media WHERE id = $id;");
            Sql.Bind(command, "$id", id);
            using var reader = command.ExecuteReader();
            return reader.Read() ? Map(reader) : null;
        }, cancellationToken);
    }

    /// <summary>(local id, message id) of every row with a channel link — the mirror's reconcile inventory, one id-only read.</summary>
    public Task<IReadOnlyList<ChannelLink>> LinkedMessagesAsync(CancellationToken cancellationToken = default) =>
        _db.ReadAsync(static connection =>
        {
            var result = new List<ChannelLink>(1024);
            // The gone filter applies here too, so flagged rows never reach the reconcile
            // inventory even though message_id is still stored.
            using var command = Sql.Command(connection, null, "SELECT id, message_id FROM media WHERE cloud_gone = 0;");
            using var reader = command.ExecuteReader();
            while (reader.Read())
                result.Add(new ChannelLink(reader.GetString(0), reader.GetInt64(1)));
            return (IReadOnlyList<ChannelLink>)result;
        }, cancellationToken);

    /// <summary>The columns the mirror's push phase needs, for EVERY visible row in feed order — not only the linked ones as
    /// <see cref="LinkedMessagesAsync"/> returns, because the pending rows are exactly the point of the work. Ordered so an
    /// interrupted push keeps what it kept and the next pass resumes at the right end (<c>PushIndex.Push</c>).</summary>
    public Task<IReadOnlyList<MirrorCandidate>> MirrorCandidatesAsync(CancellationToken cancellationToken = default) =>
        _db.ReadAsync(static connection =>
        {
            var result = new List<MirrorCandidate>(1024);
            using var command = Sql.Command(connection, null,
                "SELECT id, message_id, filename, created_at, caption_date, size, mime_type FROM media WHERE cloud_gone = 0 ORDER BY created_at DESC, id DESC;");
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                result.Add(new MirrorCandidate(
                    reader.GetString(0),
                    reader.GetInt64(1),
                    reader.GetString(2),
                    reader.GetInt64(3),
                    reader.IsDBNull(4) ? null : reader.GetString(4),
                    reader.IsDBNull(5) ? null : reader.GetInt64(5),
                    reader.IsDBNull(6) ? null : reader.GetString(6)));
            }
            return (IReadOnlyList<MirrorCandidate>)result;
        }, cancellationToken);

    /// <summary>(local id, message id) of the linked rows behind the given channel messages — the purge's ledger read, one targeted
    /// indexed SELECT per chunk. The mirror must be consulted BEFORE the table rows are deleted: the rows are the only place the link lives.</summary>
    public Task<IReadOnlyList<ChannelLink>> LinksForMessagesAsync(IReadOnlyList<long> messageIds, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(messageIds);

        return _db.ReadAsync(connection =>
        {
            var result = new List<ChannelLink>(messageIds.Count);
            // Chunking keeps each IN list under SQLite's bound-parameter limit. Results from all
            // chunks are concatenated, so duplicate message ids across chunks can yield the same
            // link twice.
            foreach (var chunk in Sql.Chunks(messageIds))
            {
                using var command = connection.CreateCommand();
                var parameters = Sql.BindList(command, chunk);
                // Rows already marked gone are excluded, so only live links are returned. The link
                // exists only in these rows, so this read must come before DeleteAsync.
                command.CommandText = $"SELECT id, message_id FROM media WHERE cloud_gone = 0 AND message_id IN ({parameters});";
                using var reader = command.ExecuteReader();
                while (reader.Read())
                    result.Add(new ChannelLink(reader.GetString(0), reader.GetInt64(1)));
            }
            return (IReadOnlyList<ChannelLink>)result;
        }, cancellationToken);
    }

    /// <summary>(local id, message id) of the given ids that still have a channel link — the explicit-delete read that
    /// partitions each id into "purge that channel copy" vs "plain delete". A targeted indexed SELECT per chunk, issued
    /// BEFORE the rows are removed: the rows are the only place the link lives. Fresh is correct — these are read ON the
    /// delete path (design: "always fresh, always on the caller's side"), so it must not trust the spine, which may be
    /// mid-load or stale at the instant a selected delete runs.</summary>
    public Task<IReadOnlyList<ChannelLink>> LinksForIdsAsync(IReadOnlyList<string> ids, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ids);

        return _db.ReadAsync(connection =>
        {
            var result = new List<ChannelLink>(ids.Count);
            foreach (var chunk in Sql.Chunks(ids))
            {
                using var command = connection.CreateCommand();
                var parameters = Sql.BindList(command, chunk);
                // Same gone filter as above. An id that is gone or absent is simply missing from
                // the result, and the caller treats it as a plain delete.
                command.CommandText = $"SELECT id, message_id FROM media WHERE cloud_gone = 0 AND id IN ({parameters});";
                using var reader = command.ExecuteReader();
                while (reader.Read())
                    result.Add(new ChannelLink(reader.GetString(0), reader.GetInt64(1)));
            }
            return (IReadOnlyList<ChannelLink>)result;
        }, cancellationToken);
    }

    /// <summary>The worker's round: enrich the existing rows in one transaction (existing rows are never deleted — the gone
    /// flag comes only from MarkCloudGoneAsync, which is why a split join cannot introduce a false gone), then INSERT OR IGNORE
    /// the genuinely new rows. Returns the number of existing rows the update matched.</summary>
    public Task<int> ApplyCloudBatchAsync(IReadOnlyList<CloudFields> updates, IReadOnlyList<MediaRow> inserts, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(updates);
        ArgumentNullException.ThrowIfNull(inserts);

        return _db.WriteAsync(connection =>
        {
            // Updates run before the inserts in one transaction. An id that is in both lists gets
            // its enriched fields first, and the insert is then ignored. A failure in either step
            // rolls back both.
            using var transaction = connection.BeginTransaction();
            var updated = UpdateCloudFields(connection, transaction, updates);
            InsertOrIgnore(connection, transaction, inserts);
            transaction.Commit();
            return updated;
        }, cancellationToken);
    }

    /// <summary>Persists just-generated video preview paths (local mutation only — never marks the row dirty).</summary>
    public Task SetPreviewPathsAsync(IReadOnlyList<KeyValuePair<string, string>> previews, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(previews);

        return _db.WriteAsync<object?>(connection =>
        {
            // An empty batch returns before opening a transaction. The null result only satisfies
            // the generic WriteAsync signature.
            if (previews.Count == 0)
                return null;

            using var transaction = connection.BeginTransaction();
            using var command = Sql.Command(connection, transaction, "UPDATE media SET preview_path = $path WHERE id = $id;");
            var pathParameter = command.Parameters.Add("$path", SqliteType.Text);
            var idParameter = command.Parameters.Add("$id", SqliteType.Text);
            // The command is prepared once and rebound per pair, so the whole batch costs one
            // plan. An id with no row updates nothing and raises no error.
            command.Prepare();
            foreach (var pair in previews)
            {
                idParameter.Value = pair.Key;
                pathParameter.Value = pair.Value;
                command.ExecuteNonQuery();
            }
            transaction.Commit();
            return null;
        }, cancellationToken);
    }

    /// <summary>Marks the worker's full-scan disappearances cloud-gone (one transaction) and reports how many rows the updates
    /// matched (already-gone rows included, not only rows that actually flipped false to true).</summary>
    public Task<int> MarkCloudGoneAsync(IReadOnlyList<string> ids, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ids);

        return _db.WriteAsync(connection =>
        {
            // The empty check runs inside the write delegate, so an empty list still goes through
            // WriteAsync but opens no transaction.
            if (ids.Count == 0)
                return 0;

            using var transaction = connection.BeginTransaction();
            var updated = 0;
            foreach (var chunk in Sql.Chunks(ids))
            {
                using var command = connection.CreateCommand();
                // Commands from CreateCommand must be enlisted explicitly. Sql.Command takes the
                // transaction as an argument instead.
                command.Transaction = transaction;
                var parameters = Sql.BindList(command, chunk);
                // Clearing remote_file_id along with the flag drops the remote handle. A later
                // UpdateCloudFields for the same id restores both the handle and the flag.
                command.CommandText = $"UPDATE media SET cloud_gone = 1, remote_file_id = NULL WHERE id IN ({parameters});";
                // ExecuteNonQuery counts matched rows, so ids that are already gone are counted
                // again, while unknown ids add nothing.
                updated += command.ExecuteNonQuery();
            }
            transaction.Commit();
            return updated;
        }, cancellationToken);
    }

    /// <summary>Hard-deletes the given ids (one transaction). The channel is untouched — by-id deletion is the cleanup path for
    /// a second app instance's copies, which deleting remotely would only recreate.</summary>
    public Task<int> DeleteAsync(IReadOnlyList<string> ids, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ids);

        return _db.WriteAsync(connection =>
        {
            if (ids.Count == 0)
                return 0;

            using var transaction = connection.BeginTransaction();
            var deleted = 0;
            foreach (var chunk in Sql.Chunks(ids))
            {
                using var command = connection.CreateCommand();
                command.Transaction = transaction;
                var parameters = Sql.BindList(command, chunk);
                // Deleting only affects local rows. The count reflects rows actually removed, so
                // unknown or duplicate ids add nothing.
                command.CommandText = $"DELETE FROM media WHERE id IN ({parameters});";
                deleted += command.ExecuteNonQuery();
            }
            transaction.Commit();
            return deleted;
        }, cancellationToken);
    }

    /// <summary>Applies worker updates: target columns are authoritative from the message; size/mime/type/geometry are
    /// COALESCE-guarded (a plain-document or services re-fetch never erases a columnar value) but NEVER gone — that flag comes
    /// only from MarkCloudGoneAsync.</summary>
    private static int UpdateCloudFields(SqliteConnection connection, SqliteTransaction transaction, IReadOnlyList<CloudFields> updates)
    {
        // An empty list skips preparing the statement and reports 0 matched.
        if (updates.Count == 0)
            return 0;

        using var command = Sql.Command(connection, transaction, """
            UPDATE media SET
                message_id       = $message_id,
                remote_file_id   = $remote_file_id,
                message_kind     = $message_kind,
                size             = COALESCE($size, size),
                mime_type        = COALESCE($mime_type, mime_type),
                type             = COALESCE($type, type),
                width            = COALESCE($width, width),
                height           = COALESCE($height, height),
                duration_seconds = COALESCE($duration_seconds, duration_seconds),
                minithumb        = COALESCE($minithumb, minithumb),
                caption_date     = COALESCE($caption_date, caption_date),
                cloud_gone       = 0
            WHERE id = $id;
            """);
        var id = command.Parameters.Add("$id", SqliteType.Text);
        var messageId = command.Parameters.Add("$message_id", SqliteType.Integer);
        var remoteFileId = command.Parameters.Add("$remote_file_id", SqliteType.Integer);
        var messageKind = command.Parameters.Add("$message_kind", SqliteType.Text);
        var size = command.Parameters.Add("$size", SqliteType.Integer);
        var mimeType = command.Parameters.Add("$mime_type", SqliteType.Text);
        var type = command.Parameters.Add("$type", SqliteType.Text);
        var width = command.Parameters.Add("$width", SqliteType.Integer);
        var height = command.Parameters.Add("$height", SqliteType.Integer);
        var duration = command.Parameters.Add("$duration_seconds", SqliteType.Integer);
        var miniThumb = command.Parameters.Add("$minithumb", SqliteType.Blob);
        var captionDate = command.Parameters.Add("$caption_date", SqliteType.Text);
        command.Prepare();

        var updated = 0;
        foreach (var update in updates)
        {
            id.Value = update.Id;
            messageId.Value = update.MessageId;
            // The explicit DBNull is needed because a null Value is not sent as SQL NULL. With
            // COALESCE, DBNull means "keep stored".
            remoteFileId.Value = update.RemoteFileId ?? (object)DBNull.Value;
            // The message kind is always written through the shared mapping so it reads back
            // through FromDbValue in Map.
            messageKind.Value = MessageKinds.ToDbValue(update.MessageKind);
            size.Value = update.Size ?? (object)DBNull.Value;
            mimeType.Value = update.MimeType ?? (object)DBNull.Value;
            type.Value = update.Type ?? (object)DBNull.Value;
            width.Value = update.Width ?? (object)DBNull.Value;
            height.Value = update.Height ?? (object)DBNull.Value;
            duration.Value = update.DurationSeconds ?? (object)DBNull.Value;
            miniThumb.Value = update.MiniThumb ?? (object)DBNull.Value;
            captionDate.Value = update.CaptionDate ?? (object)DBNull.Value;
            updated += command.ExecuteNonQuery();
        }
        return updated;
    }

    /// <summary>Genuinely new rows only — INSERT OR IGNORE against the id uniqueness (design: "No UPSERT shape exists in the
    /// code"; no CONFLICT clause is written by this codebase). An id that exists is left exactly as stored.</summary>
    private static void InsertOrIgnore(SqliteConnection connection, SqliteTransaction transaction, IReadOnlyList<MediaRow> inserts)
    {
        // An empty insert list still commits the update part of the batch.
        if (inserts.Count == 0)
            return;

        // OR IGNORE also skips rows that break any other constraint, without any error, so a
        // dropped insert is not reported.
        using var command = Sql.Command(connection, transaction, """
            INSERT OR IGNORE INTO media (
                id, filename, created_at, caption_date, size, mime_type, type, message_id,
                remote_file_id, message_kind, width, height, duration_seconds, minithumb,
                preview_path, cloud_gone
            ) VALUES (
                $id, $filename, $created_at, $caption_date, $size, $mime_type, $type, $message_id,
                $remote_file_id, $message_kind, $width, $height, $duration_seconds, $minithumb,
                $preview_path, $cloud_gone
            );
            """);
        var id = command.Parameters.Add("$id", SqliteType.Text);
        var filename = command.Parameters.Add("$filename", SqliteType.Text);
        var createdAt = command.Parameters.Add("$created_at", SqliteType.Integer);
        var captionDate = command.Parameters.Add("$caption_date", SqliteType.Text);
        var size = command.Parameters.Add("$size", SqliteType.Integer);
        var mimeType = command.Parameters.Add("$mime_type", SqliteType.Text);
        var type = command.Parameters.Add("$type", SqliteType.Text);
        var messageId = command.Parameters.Add("$message_id", SqliteType.Integer);
        var remoteFileId = command.Parameters.Add("$remote_file_id", SqliteType.Integer);
        var messageKind = command.Parameters.Add("$message_kind", SqliteType.Text);
        var width = command.Parameters.Add("$width", SqliteType.Integer);
        var height = command.Parameters.Add("$height", SqliteType.Integer);
        var duration = command.Parameters.Add("$duration_seconds", SqliteType.Integer);
        var miniThumb = command.Parameters.Add("$minithumb", SqliteType.Blob);
        var previewPath = command.Parameters.Add("$preview_path", SqliteType.Text);
        var cloudGone = command.Parameters.Add("$cloud_gone", SqliteType.Integer);
        command.Prepare();

        foreach (var row in inserts)
        {
            id.Value = row.Id;
            filename.Value = row.FileName;
            createdAt.Value = row.CreatedAtMillis;
            captionDate.Value = row.CaptionDate ?? (object)DBNull.Value;
            size.Value = row.Size ?? (object)DBNull.Value;
            mimeType.Value = row.MimeType ?? (object)DBNull.Value;
            // type and filename are bound without a null guard, so new rows must carry both
            // values.
            type.Value = row.Type;
            messageId.Value = row.MessageId;
            remoteFileId.Value = row.RemoteFileId ?? (object)DBNull.Value;
            messageKind.Value = MessageKinds.ToDbValue(row.MessageKind);
            width.Value = row.Width ?? (object)DBNull.Value;
            height.Value = row.Height ?? (object)DBNull.Value;
            duration.Value = row.DurationSeconds ?? (object)DBNull.Value;
            miniThumb.Value = row.MiniThumb ?? (object)DBNull.Value;
            previewPath.Value = row.PreviewPath ?? (object)DBNull.Value;
            // cloud_gone is stored as an integer 0 or 1, matching how SizesAsync and Map read it
            // back.
            cloudGone.Value = row.CloudGone ? 1 : 0;
            command.ExecuteNonQuery();
        }
    }

    /// <summary>Maps one row reader — the SELECT list above is the single source of the column order.</summary>
    private static MediaRow Map(SqliteDataReader reader) => new()
    {
        RowId = reader.GetInt64(0),
        Id = reader.GetString(1),
        FileName = reader.GetString(2),
        CreatedAtMillis = reader.GetInt64(3),
        CaptionDate = reader.IsDBNull(4) ? null : reader.GetString(4),
        Size = reader.IsDBNull(5) ? null : reader.GetInt64(5),
        MimeType = reader.IsDBNull(6) ? null : reader.GetString(6),
        Type = reader.GetString(7),
        MessageId = reader.GetInt64(8),
        RemoteFileId = reader.IsDBNull(9) ? null : reader.GetInt64(9),
        MessageKind = MessageKinds.FromDbValue(reader.GetString(10)),
        Width = reader.IsDBNull(11) ? null : reader.GetInt32(11),
        Height = reader.IsDBNull(12) ? null : reader.GetInt32(12),
        DurationSeconds = reader.IsDBNull(13) ? null : reader.GetInt32(13),
        MiniThumb = reader.IsDBNull(14) ? null : (byte[])reader.GetValue(14),
        PreviewPath = reader.IsDBNull(15) ? null : reader.GetString(15),
        CloudGone = reader.GetInt64(16) != 0,
    };
}
