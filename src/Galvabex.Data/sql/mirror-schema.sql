CREATE TABLE mirror (
    id            TEXT    NOT NULL PRIMARY KEY,
    state         TEXT    NOT NULL CHECK (state IN ('WANTED', 'MIRRORED', 'DECLINED')),
    relative_path TEXT,
    size          INTEGER,
    ntfs_file_id  TEXT,
    head_tail     BLOB,
    first_wanted  INTEGER NOT NULL,
    last_present  INTEGER,
    declined_at   INTEGER
);

CREATE TABLE settings (
    key   TEXT NOT NULL PRIMARY KEY,
    value TEXT NOT NULL
);
