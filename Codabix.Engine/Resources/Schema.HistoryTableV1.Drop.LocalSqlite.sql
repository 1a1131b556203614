DROP TABLE IF EXISTS "HistoryValues";
