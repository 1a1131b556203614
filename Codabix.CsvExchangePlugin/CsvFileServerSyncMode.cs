/*
 * Sync direction choices, listed in the same order as FileSyncMode.
 */
namespace Codabix.CsvExchangePlugin
{
    public enum CsvFileServerSyncMode
    {
        FileToSystem,
        SystemToFile
    }
}
