IF OBJECT_ID(N'HistoryValues', N'U') IS NOT NULL
DROP TABLE "HistoryValues";
