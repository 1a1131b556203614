/*
 * Worker that holds SFTP connection settings and a wait timeout, plus an optional thread and
 * semaphore for the file server connection.
 */
using System.Threading;

internal sealed partial class SftpConnectionWorker : ObservableItemBase
{
    private readonly SftpConnectionSettings _connectionSettings;
    private readonly int _fileServerWaitTimeout;
    /// <summary>
    /// The thread and semaphore start unset.
    /// </summary>
    private Thread? _fileServerConnectionThread;
    private SemaphoreSlim? _fileServerConnectionSync;

    public SftpConnectionWorker(SftpConnectionSettings connectionSettings, int fileServerWaitTimeout)
    {
        _connectionSettings = connectionSettings;
        _fileServerWaitTimeout = fileServerWaitTimeout;
    }
}
