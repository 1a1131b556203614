/*
 * Sync action choices, ordered like FileSyncAction's Keep, Truncate, Delete, Move.
 */
namespace Codabix.CsvExchangePlugin
{
    enum CsvFileServerSyncAction
    {
        KeepFile,
        TruncateFile,
        DeleteFile,
        MoveFile
    }
}
