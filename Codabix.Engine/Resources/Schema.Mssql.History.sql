-- Codabix history database, Microsoft SQL Server 2014+ (schema version 54); table and column names: see Codabix.Engine/StringTable.Database.cs.
CREATE TABLE "tHistorySchema" (
    uVersion BIGINT NOT NULL
);
INSERT INTO "tHistorySchema" (uVersion) VALUES (54);

IF OBJECT_ID(N'HistoryValues', N'U') IS NULL
CREATE TABLE "HistoryValues" (
    uIndex BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    uNode BIGINT NOT NULL,
    uSequence BIGINT NOT NULL DEFAULT (0),
    uCategory INT NOT NULL DEFAULT (0),
    uValueType BIGINT NOT NULL DEFAULT (0),
    uValue NVARCHAR(MAX) NOT NULL DEFAULT (''),
    uStatusCode INT NOT NULL DEFAULT (0),
    uStatusText NVARCHAR(2048) NULL,
    uTimestamp DATETIME2 NOT NULL,
    uTimestampTicks BIGINT NOT NULL,
    uServerTimestamp DATETIME2 NOT NULL,
    uServerTimestampTicks BIGINT NOT NULL,
    uModifiedBy BIGINT NOT NULL DEFAULT (1),
    uModifiedAt DATETIME2 NOT NULL DEFAULT (SYSUTCDATETIME()),
    uCreatedBy BIGINT NOT NULL DEFAULT (1),
    uCreatedAt DATETIME2 NOT NULL DEFAULT (SYSUTCDATETIME())
);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'ix_HistoryValues_uNode')
CREATE INDEX "ix_HistoryValues_uNode" ON "HistoryValues" (uNode, uTimestampTicks);
