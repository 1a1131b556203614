/*
 * Sync trigger choices for a file; FileChanged is the only member.
 */
namespace Codabix.CsvExchangePlugin
{
    public enum CsvFileServerSyncTrigger
    {
        FileChanged
    }
}
