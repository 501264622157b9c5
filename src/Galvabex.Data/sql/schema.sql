CREATE TABLE media (
    id               TEXT    NOT NULL PRIMARY KEY,
    filename         TEXT    NOT NULL,
    created_at       INTEGER NOT NULL,
    size             INTEGER,
    mime_type        TEXT,
    type             TEXT    NOT NULL,
    message_id       INTEGER NOT NULL,
    remote_file_id   INTEGER,
    message_kind     TEXT    NOT NULL,
    width            INTEGER,
    height           INTEGER,
    duration_seconds INTEGER,
    minithumb        BLOB,
    preview_path     TEXT,
    cloud_gone       INTEGER NOT NULL DEFAULT 0
);

CREATE INDEX media_feed ON media (created_at, id);
CREATE INDEX media_message_id ON media (message_id);

CREATE TABLE settings (
    key   TEXT NOT NULL PRIMARY KEY,
    value TEXT NOT NULL
);
