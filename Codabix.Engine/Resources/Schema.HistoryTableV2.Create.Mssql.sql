-- history values of one node (CodabixHistoryValueMode.TablePerNode), Microsoft SQL Server 2014+; %NODEID% = the node id
IF OBJECT_ID(N'NodeHistoryValue_%NODEID%', N'U') IS NULL
CREATE TABLE "NodeHistoryValue_%NODEID%" (
    uIndex BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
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
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'ix_NodeHistoryValue_%NODEID%')
CREATE INDEX "ix_NodeHistoryValue_%NODEID%" ON "NodeHistoryValue_%NODEID%" (uTimestampTicks);
