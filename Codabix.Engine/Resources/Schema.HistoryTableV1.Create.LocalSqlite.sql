-- history values of all nodes in one table (CodabixHistoryValueMode.Default), SQLite
CREATE TABLE IF NOT EXISTS "HistoryValues" (
    uIndex INTEGER PRIMARY KEY AUTOINCREMENT,
    uNode BIGINT NOT NULL,
    uSequence BIGINT NOT NULL DEFAULT 0,
    uCategory INT NOT NULL DEFAULT 0,
    uValueType BIGINT NOT NULL DEFAULT 0,
    uValue TEXT NOT NULL DEFAULT '',
    uStatusCode INT NOT NULL DEFAULT 0,
    uStatusText VARCHAR(2048) NULL,
    uTimestamp DATETIME NOT NULL,
    uTimestampTicks BIGINT NOT NULL,
    uServerTimestamp DATETIME NOT NULL,
    uServerTimestampTicks BIGINT NOT NULL,
    uModifiedBy BIGINT NOT NULL DEFAULT 1,
    uModifiedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    uCreatedBy BIGINT NOT NULL DEFAULT 1,
    uCreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
CREATE INDEX IF NOT EXISTS "ix_HistoryValues_uNode" ON "HistoryValues" (uNode, uTimestampTicks);
