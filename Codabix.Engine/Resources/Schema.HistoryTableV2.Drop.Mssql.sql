IF OBJECT_ID(N'NodeHistoryValue_%NODEID%', N'U') IS NOT NULL
DROP TABLE "NodeHistoryValue_%NODEID%";
