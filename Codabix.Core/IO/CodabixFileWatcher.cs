using Codabix.Security;
using Codabix.Threading;
using Codabix.Threading.Utils;
using System.Diagnostics;
using Lorvirix;

namespace Codabix.IO
{
    /// <summary>
    /// Watches multiple <see cref="FileSystemWatcher"/> on a background thread.
    /// </summary>
    public partial class CodabixFileWatcher
    {
        #region Variables (private)
        /// <summary>
        /// The <see cref="object"/> for which a lock has to be acquired to access other private variables
        /// in this class.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object syncRoot = new object();

        /// <summary>
        /// The list with all the until now added <see cref="CodabixFileWatcherFile"/> instances.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<CodabixFileWatcherFile> files;

        /// <summary>
        /// The interval in milliseconds after which the internal background thread checks all files for
        /// modifications, in addition to the notifications of the <see cref="FileSystemWatcher"/> instances.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int waitInterval;

        /// <summary>
        /// The important runtime data structure that is non-null when the watcher has been started.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RuntimeData? runtimeData;
        #endregion

        #region Events (public)
        /// <summary>
        /// Called whenever a watched file has changed. This may be either because the OS raised an event
        /// that the file was changed or because of checks of the underlying background thread.
        /// </summary>
        public event EventHandler<CodabixFileWatcher, CodabixFileWatcherEventArgs>? FileChanged;
        #endregion

        #region Functions (public)
        /// <summary>
        /// Initializes this instances with the provided interval
        /// </summary>
        /// <param name="waitInterval">The interval in milliseconds for checking all files for modifications</param>
        public CodabixFileWatcher(int waitInterval)
        {
            Lorvirix.Guard.DenyOutOfRange(waitInterval, bug(243), -1, int.MaxValue);

            this.waitInterval = waitInterval;
            files = new List<CodabixFileWatcherFile>();
        }

        /// <summary>
        /// The interval in milliseconds as specified in the constructor.
        /// </summary>
        public int WaitInterval => waitInterval;

        /// <summary>
        /// Adds a new directory or file to this instance to watch for modifications.
        /// </summary>
        /// <param name="file">The file to watch</param>
        public void AddFile(CodabixFileWatcherFile @file)
        {
            lock (syncRoot)
            {
                files.Add(@file);

                if (runtimeData != null)
                {
                    ActivateFile(@file);
                }
            }
        }

        /// <summary>
        /// Removes a file from being watched.
        /// </summary>
        /// <param name="file">The file to no longer watch</param>
        /// <returns><see langword="true"/> if the file was being watched and has now been removed</returns>
        public bool RemoveFile(CodabixFileWatcherFile @file)
        {
            lock (syncRoot)
            {
                if (files.Remove(@file))
                {
                    if (runtimeData != null)
                    {
                        DeactivateFile(@file, null);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts watching all directories/files that have been passed to <see cref="AddFile"/>
        /// and is running until <see cref="Stop"/> is called.
        /// </summary>
        public void Start()
        {
            lock (syncRoot)
            {
                if (runtimeData != null)
                {
                    return;
                }
                var data = runtimeData = new RuntimeData();

                foreach (var @file in files)
                {
                    ActivateFile(@file);
                }

                data.WatcherThread = CodabixTaskFactory.CreateThread(() => RunWatcher(data));
                data.WatcherThread.Start();
            }
        }

        /// <summary>
        /// Stops watching all directories/files.
        /// </summary>
        public void Stop()
        {
            RuntimeData? data;

            lock (syncRoot)
            {
                if (runtimeData == null)
                {
                    return;
                }
                data = runtimeData;

                foreach (var change in data.ActiveFiles.Values)
                {
                    DeactivateFile(null, change);
                }

                data.IsStopRequested = true;
                data.Semaphore.Release();

                runtimeData = null;
            }

            Debug.Assert(data.WatcherThread != null);
            data.WatcherThread.Join();

            data.Semaphore.Dispose();
        }

        /// <summary>
        /// Raises the event <see cref="FileChanged"/>
        /// </summary>
        /// <param name="e">Defines the relevant <see cref="EventArgs"/></param>
        protected virtual void OnFileChanged(CodabixFileWatcherEventArgs e)
        {
            var @event = FileChanged;
            @event?.Invoke(this, e);
        }
        #endregion

        #region Functions (private)
        /// <summary>
        /// Adds the provided file to the running watcher and wakes up the background thread to check it.
        /// </summary>
        /// <param name="file">The file to watch for modifications</param>
        private void ActivateFile(CodabixFileWatcherFile file)
        {
            Debug.Assert(Monitor.IsEntered(syncRoot));

            Debug.Assert(runtimeData != null);
            Debug.Assert(!runtimeData.ActiveFiles.ContainsKey(file));

            var data = runtimeData;
            WatchedFile? change = null;
            change = new WatchedFile(file, () => CreateFileSystemWatcher(file, change!, data));
            runtimeData.ActiveFiles.Add(file, change);

            // Check if thread needs to be woken up
            if (data.Semaphore.CurrentCount == 0)
            {
                data.Semaphore.Release();
            }
        }

        /// <summary>
        /// Adds deactivation of the provided file and triggers it to be deactivated from
        /// being checked for modification.
        /// </summary>
        /// <param name="file">The file to watch for modifications</param>
        /// <param name="change">The data that belongs to the provided <see cref="CodabixFileWatcherFile"/></param>
        private void DeactivateFile(CodabixFileWatcherFile? file, WatchedFile? change)
        {
            Debug.Assert(Monitor.IsEntered(syncRoot));

            Debug.Assert(runtimeData != null);
            if (change == null)
            {
                change = runtimeData.ActiveFiles[file!];
                runtimeData.ActiveFiles.Remove(file!);
            }

            runtimeData.RemovedFiles.Add(change);

            // Check if thread needs to be woken up
            if (runtimeData.Semaphore.CurrentCount == 0)
            {
                runtimeData.Semaphore.Release();
            }
        }

        /// <summary>
        /// Checks the file for changes and publishes the result via a method invocation.
        /// </summary>
        /// <param name="watchedFile">The file to check</param>
        /// <param name="hasBeenChanged"><see langword="true"/> if the file has been changed by either some event or a change from this method</param>
        private void CheckFile(WatchedFile watchedFile, bool hasBeenChanged)
        {
            try
            {
                var path = watchedFile.File.FullPath; // Important: Access "FullPath" here so an invalid path fails first!
                CodabixFileAccessContext? fileAccessContext = null;
                if (watchedFile.File.VerifyPathAccess)
                {
                    fileAccessContext = VerifyFileAccess(watchedFile.File.FullPath);
                }

                // We need to verify the file/directory still exists even though it has been reported as changed,
                // because consecutive events with changed, remove pairs are possible
                if (watchedFile.File.FilePattern == null)
                {
                    CheckFileState(watchedFile, hasBeenChanged, ref watchedFile.GetState(), new FileInfo(watchedFile.File.FullPath), fileAccessContext);
                }
                else
                {
                    var foundFiles = watchedFile.FoundFiles ??= new Dictionary<string, WatchedFile.FileState>();

                    FileInfo[]? files = null;
                    (fileAccessContext ?? CodabixFileAccessContext.Empty).RunImpersonated(() =>
                    {
                        files = new DirectoryInfo(watchedFile.File.FullPath).GetFiles(watchedFile.File.FilePattern!);
                    });
                    Debug.Assert(files != null);

                    var oldFiles = new HashSet<string>(foundFiles.Keys);
                    foreach (var newFile in files)
                    {
                        oldFiles.Remove(newFile.Name);

                        foundFiles.TryGetValue(newFile.Name, out var change);
                        CheckFileState(watchedFile, hasBeenChanged, ref change, newFile, null);
                        foundFiles[newFile.Name] = change;
                    }
                    foreach (var oldFile in oldFiles)
                    {
                        var change = foundFiles[oldFile];
                        CheckFileState(watchedFile, hasBeenChanged, ref change, new FileInfo(Path.Combine(watchedFile.File.FullPath, oldFile)), null);
                        foundFiles.Remove(oldFile);
                    }
                }
            }
            catch (Exception e) when (e.CanCatch())
            {
                CodabixRuntimeLog.LogWarning($"{bug(531)}"
                    + $"while checking for possible modifications in the file {watchedFile.File.Path}: " + e.Message);
            }
        }

        /// <summary>
        /// The entry function of the background data-watcher thread.
        /// </summary>
        /// <param name="data">Data used for thread synchronization and operation</param>
        private void RunWatcher(RuntimeData data)
        {
            var lastFinished = CodabixTimeUtils.GetTimestampTicks(true) / TimeSpan.TicksPerMillisecond;
            for (; ; )
            {
                // Wait until we shall check the files' state
                bool hasInterval = data.Semaphore.Wait(waitInterval < 0 ? Timeout.Infinite : (int) Math.Max(0, waitInterval - ((CodabixTimeUtils.GetTimestampTicks(true) / TimeSpan.TicksPerMillisecond) - lastFinished)));
                var newFinishedTimestamp = CodabixTimeUtils.GetTimestampTicks(true) / TimeSpan.TicksPerMillisecond;
                var triggerFullCheck = false;
                if (!hasInterval || (waitInterval >= 0 && (newFinishedTimestamp - lastFinished) >= waitInterval))
                {
                    triggerFullCheck = true;
                    lastFinished = newFinishedTimestamp;
                }

                // Store the current synchronization data for this iteration
                WatchedFile[] changes;
                List<WatchedFile>? removedChanges = null;
                bool breakParent = false;
                lock (syncRoot)
                {
                    if (hasInterval)
                    {
                        // Check whether stopping has been requested
                        breakParent = data.IsStopRequested;

                        // Get removed changes
                        if (data.RemovedFiles.Count > 0)
                        {
                            removedChanges = new List<WatchedFile>(data.RemovedFiles);
                            data.RemovedFiles.Clear();
                        }
                    }

                    // Store all changes so they can be updated afterwards without holding the lock
                    changes = data.ActiveFiles.Values.ToArray();
                }

                // Close all removed changes
                if (removedChanges != null)
                {
                    foreach (var change in removedChanges)
                    {
                        var freeWatcher = change.Watcher;
                        if (freeWatcher != null)
                        {
                            lock (change.SyncRoot)
                            {
                                freeWatcher.EnableRaisingEvents = false;
                            }
                            freeWatcher.Dispose();
                        }
                    }
                }

                // If stopping has been requested, stop this thread
                if (breakParent)
                {
                    break;
                }

                foreach (var change in changes)
                {
                    // Check if the file has not been checked yet
                    if (!change.IsInitialized)
                    {
                        change.IsInitialized = true;

                        // Initial check of the file
                        CheckFile(change, true);
                    }

                    // Check whether the file has been reported as changed
                    else if (change.IsInitialized && change.ExchangeChanged(false))
                    {
                        // File has finished changing, check common state
                        CheckFile(change, false);
                    }

                    else
                    {
                        if (!triggerFullCheck || !change.IsInitialized)
                        {
                            // Nothing to do
                            continue;
                        }

                        // The interval has elapsed, check the file's state
                        CheckFile(change, false);
                    }

                    // Setup file system event watching if necessary/possible
                    lock (change.SyncRoot)
                    {
                        try
                        {
                            change.Watcher ??= change.WatcherFactory();
                            if (!change.Watcher!.EnableRaisingEvents)
                            {
                                change.Watcher!.EnableRaisingEvents = true;
                            }
                        }
                        catch (Exception e) when (e.CanCatch())
                        {
                            if (change.Watcher != null)
                            {
                                change.Watcher!.EnableRaisingEvents = false;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Types (private)
        /// <summary>
        /// The runtime data of a single watched <see cref="CodabixFileWatcherFile"/>.
        /// </summary>
        private sealed partial class WatchedFile
        {
            private int changedFlag;
            public FileState State;
            private object syncRoot;
            private bool initialized;
            private readonly CodabixFileWatcherFile file;
            private readonly Func<FileSystemWatcher> watcherFactory;
            private FileSystemWatcher? watcher;
            private Dictionary<string, FileState>? foundFiles;

            public WatchedFile(CodabixFileWatcherFile file, Func<FileSystemWatcher> watcherFactory)
            {
                SyncRoot = new object();
                this.file = file;
                this.watcherFactory = watcherFactory;
            }

            /// <summary>
            /// The last known state of a single file.
            /// </summary>
            public partial struct FileState
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                private bool isKnown;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                private DateTime lastWriteTimeUtc;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                private long length;
            }
        }

        /// <summary>
        /// The data used by the background thread while the watcher is running.
        /// </summary>
        private sealed partial class RuntimeData
        {
            private bool stopRequested;
            private Thread? watcherThread;
            private readonly SemaphoreSlim semaphore;
            private readonly IDictionary<CodabixFileWatcherFile, WatchedFile> activeFiles;
            private readonly List<WatchedFile> removedFiles;

            public RuntimeData()
            {
                semaphore = new SemaphoreSlim(0);
                activeFiles = new Dictionary<CodabixFileWatcherFile, WatchedFile>();
                removedFiles = new List<WatchedFile>();
            }
        }
        #endregion
    }
}
