CREATE TABLE settings (
    key   TEXT PRIMARY KEY NOT NULL,
    value TEXT
);
