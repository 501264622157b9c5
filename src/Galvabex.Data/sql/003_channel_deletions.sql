CREATE TABLE channel_deletions (
    message_id INTEGER NOT NULL PRIMARY KEY,
    id         TEXT    NOT NULL,
    deleted_at INTEGER NOT NULL
);
