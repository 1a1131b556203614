/*
 * Two kinds of watched-file change: Changed (0) and Deleted (1).
 */
namespace Codabix.IO
{
    public enum CodabixFileWatcherChangeType
    {
        Changed = 0,

        Deleted = 1
    }
}
