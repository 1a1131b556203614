-- history values of one node (CodabixHistoryValueMode.TablePerNode), MySQL 8.0.11+/MariaDB 10.3+; %NODEID% = the node id
CREATE TABLE IF NOT EXISTS "NodeHistoryValue_%NODEID%" (
    uIndex BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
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
    INDEX "ix_NodeHistoryValue_%NODEID%" (uTimestampTicks)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;
