using Codabix.Security;
using System.Diagnostics;

namespace Codabix.IO
{
    public partial class CodabixFileWatcher
    {
        #region Functions (private)
        /// <summary>
        /// Creates the <see cref="FileSystemWatcher"/> of a watched file: its events only mark the file as changed and
        /// wake up the background thread, which then checks the file.
        /// </summary>
        private static FileSystemWatcher CreateFileSystemWatcher(CodabixFileWatcherFile file, WatchedFile change, RuntimeData data)
        {
            var watcher = file.FilePattern == null
                ? new FileSystemWatcher(Path.GetDirectoryName(file.FullPath)!, Path.GetFileName(file.FullPath))
                : new FileSystemWatcher(file.FullPath, file.FilePattern);

            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.CreationTime;

            void OnEvent(object sender, EventArgs e)
            {
                change.ExchangeChanged(true);

                try
                {
                    if (data.Semaphore.CurrentCount == 0)
                    {
                        data.Semaphore.Release();
                    }
                }
                catch (ObjectDisposedException)
                {
                    // The watcher has been stopped meanwhile
                }
            }

            watcher.Changed += OnEvent;
            watcher.Created += OnEvent;
            watcher.Deleted += OnEvent;
            watcher.Renamed += OnEvent;
            watcher.Error += OnEvent;

            return watcher;
        }

        /// <summary>
        /// Verifies the read access to the watched path via the <see cref="CodabixAccessSecurity"/>
        /// (write access is verified when a file is opened for <see cref="CodabixFileWatcherFile.ReadWriteAccess"/>).
        /// </summary>
        private static CodabixFileAccessContext VerifyFileAccess(string path) => CodabixPath.VerifyReadAccess(path);

        /// <summary>
        /// Compares the current state of a file with its last known state and raises <see cref="FileChanged"/>
        /// when it appeared, changed or disappeared.
        /// </summary>
        /// <param name="watchedFile">The watched file (or directory) the file belongs to</param>
        /// <param name="isInitialCheck"><see langword="true"/> on the first check after watching started: then a file that
        /// exists is only reported if <see cref="CodabixFileWatcherFile.RaiseFileChangedOnInitialization"/> is set</param>
        /// <param name="state">The last known state of the file, updated by this method</param>
        /// <param name="fileInfo">The file</param>
        /// <param name="fileAccessContext">The access context to run the file operations in</param>
        private void CheckFileState(WatchedFile watchedFile, bool isInitialCheck, ref WatchedFile.FileState state, FileInfo fileInfo, CodabixFileAccessContext? fileAccessContext)
        {
            var file = watchedFile.File;
            var oldState = state;

            var newState = (fileAccessContext ?? CodabixFileAccessContext.Empty).RunImpersonated(() =>
            {
                fileInfo.Refresh();

                var currentState = fileInfo.Exists ? new WatchedFile.FileState(fileInfo.LastWriteTimeUtc, fileInfo.Length) : default;

                if (currentState.IsKnown)
                {
                    bool report = oldState.IsKnown ? !oldState.Equals(currentState) : (!isInitialCheck || file.RaiseFileChangedOnInitialization);

                    if (report)
                    {
                        RaiseChanged(file, fileInfo);
                    }
                }
                else if (oldState.IsKnown)
                {
                    OnFileChanged(new CodabixFileWatcherEventArgs(file, fileInfo.FullName, CodabixFileWatcherChangeType.Deleted, ArraySegment<byte>.Empty, null!));
                }

                return currentState;
            });

            state = newState;
        }

        /// <summary>
        /// Opens the changed file as requested by the <see cref="CodabixFileWatcherFile"/> and raises <see cref="FileChanged"/>.
        /// </summary>
        private void RaiseChanged(CodabixFileWatcherFile file, FileInfo fileInfo)
        {
            FileStream? stream = null;

            try
            {
                if (file.ReadWriteAccess)
                {
                    if (file.VerifyPathAccess)
                    {
                        CodabixPath.VerifyWriteAccess(fileInfo.FullName);
                    }

                    stream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                }
                else if (file.PreloadFileWhenChecking)
                {
                    stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite | CodabixFileShares.Delete);
                }

                var contents = ArraySegment<byte>.Empty;
                if (file.PreloadFileWhenChecking)
                {
                    using var buffer = new MemoryStream();
                    stream!.CopyTo(buffer);
                    contents = new ArraySegment<byte>(buffer.GetBuffer(), 0, (int)buffer.Length);

                    stream.Position = 0;
                }

                OnFileChanged(new CodabixFileWatcherEventArgs(file, fileInfo.FullName, CodabixFileWatcherChangeType.Changed, contents,
                    file.ReadWriteAccess ? stream! : null!));
            }
            finally
            {
                stream?.Dispose();
            }
        }
        #endregion

        #region Types (private)
        private sealed partial class WatchedFile
        {
            public CodabixFileWatcherFile File => file;

            public Func<FileSystemWatcher> WatcherFactory => watcherFactory;

            public FileSystemWatcher? Watcher { get => watcher; set => watcher = value; }

            public object SyncRoot { get => syncRoot; private set => syncRoot = value; }

            public bool IsInitialized { get => initialized; set => initialized = value; }

            /// <summary>
            /// The last known states of the files found in a watched directory (when a file pattern is used).
            /// </summary>
            public Dictionary<string, FileState>? FoundFiles { get => foundFiles; set => foundFiles = value; }

            public ref FileState GetState() => ref State;

            /// <summary>
            /// Sets whether the file has been reported as changed and returns the previous value.
            /// </summary>
            public bool ExchangeChanged(bool changed) => Interlocked.Exchange(ref changedFlag, changed ? 1 : 0) != 0;

            public partial struct FileState : IEquatable<FileState>
            {
                public FileState(DateTime lastWriteTimeUtc, long length)
                {
                    isKnown = true;
                    this.lastWriteTimeUtc = lastWriteTimeUtc;
                    this.length = length;
                }

                /// <summary>
                /// Whether the file existed when it was checked last.
                /// </summary>
                public bool IsKnown => isKnown;

                public bool Equals(FileState other) => isKnown == other.isKnown && lastWriteTimeUtc == other.lastWriteTimeUtc && length == other.length;

                public override bool Equals(object? obj) => obj is FileState other && Equals(other);

                public override int GetHashCode() => HashCode.Combine(isKnown, lastWriteTimeUtc, length);
            }
        }

        private sealed partial class RuntimeData
        {
            public bool IsStopRequested { get => stopRequested; set => stopRequested = value; }

            public Thread? WatcherThread { get => watcherThread; set => watcherThread = value; }

            public SemaphoreSlim Semaphore => semaphore;

            public IDictionary<CodabixFileWatcherFile, WatchedFile> ActiveFiles => activeFiles;

            public List<WatchedFile> RemovedFiles => removedFiles;
        }
        #endregion
    }
}
