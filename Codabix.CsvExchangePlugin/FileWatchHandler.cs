/*
 * Handler that holds the shared watcher host, an optional watcher for one file, and an optional
 * exclusive-watch state.
 */
using Codabix.IO;

using Lorvirix;

internal sealed partial class FileWatchHandler : ObservableItemBase
{
    private readonly FileWatcherHost _watcherHost;
    private CodabixFileWatcherFile? _fileWatcher;
    private WatchState? _exclusive;

    public FileWatchHandler(FileWatcherHost watcherHost)
    {
        // The host is required.
        Guard.DenyNull(watcherHost, nameof(watcherHost));

        _watcherHost = watcherHost;
    }

    /// <summary>
    /// Pairs a lock object supplied by the caller with an exclusive flag.
    /// </summary>
    private sealed class WatchState
    {
        private readonly object _sync;
        private bool _exclusive;

        public WatchState(object sync)
        {
            _sync = sync;
        }
    }
}
