-- Codabix history database, MySQL 8.0.11+/MariaDB 10.3+ (schema version 54); table and column names: see Codabix.Engine/StringTable.Database.cs.
CREATE TABLE "tHistorySchema" (
    uVersion BIGINT NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;
INSERT INTO "tHistorySchema" (uVersion) VALUES (54);

CREATE TABLE IF NOT EXISTS "HistoryValues" (
    uIndex BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    uNode BIGINT NOT NULL,
    uSequence BIGINT NOT NULL DEFAULT 0,
    uCategory INT NOT NULL DEFAULT 0,
    uValueType BIGINT NOT NULL DEFAULT 0,
    uValue LONGTEXT NOT NULL,
    uStatusCode INT NOT NULL DEFAULT 0,
    uStatusText VARCHAR(2048) NULL,
    uTimestamp DATETIME(6) NOT NULL,
    uTimestampTicks BIGINT NOT NULL,
    uServerTimestamp DATETIME(6) NOT NULL,
    uServerTimestampTicks BIGINT NOT NULL,
    uModifiedBy BIGINT NOT NULL DEFAULT 1,
    uModifiedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    uCreatedBy BIGINT NOT NULL DEFAULT 1,
    uCreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX "ix_HistoryValues_uNode" (uNode, uTimestampTicks)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;
