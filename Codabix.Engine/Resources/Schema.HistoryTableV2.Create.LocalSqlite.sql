-- history values of one node (CodabixHistoryValueMode.TablePerNode), SQLite; %NODEID% = the node id
CREATE TABLE IF NOT EXISTS "NodeHistoryValue_%NODEID%" (
    uIndex INTEGER PRIMARY KEY AUTOINCREMENT,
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
CREATE INDEX IF NOT EXISTS "ix_NodeHistoryValue_%NODEID%" ON "NodeHistoryValue_%NODEID%" (uTimestampTicks);
