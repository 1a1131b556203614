using Codabix.Security;
using System.Diagnostics;

namespace Codabix.IO
{
    /// <summary>
    /// Describes a file and how it shall be watched by a <see cref="CodabixFileWatcher"/>.
    /// </summary>
    public class CodabixFileWatcherFile
    {
        #region Variables (private)
        /// <summary>
        /// The file's path as specified in <see cref="CodabixFileWatcherFile(string, string?, bool, bool, bool, bool)"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string watchedPath;

        /// <summary>
        /// The file's pattern as specified in <see cref="CodabixFileWatcherFile(string, string?, bool, bool, bool, bool)"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? pattern;

        /// <summary>
        /// The file's preload flag as specified in <see cref="CodabixFileWatcherFile(string, string?, bool, bool, bool, bool)"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool preload;

        /// <summary>
        /// The file's read-write flag as specified in <see cref="CodabixFileWatcherFile(string, string?, bool, bool, bool, bool)"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool openReadWrite;

        /// <summary>
        /// The file's verify path access flag as specified in <see cref="CodabixFileWatcherFile(string, string?, bool, bool, bool, bool)"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool verifyAccess;

        /// <summary>
        /// The file's "raise file changed on initialization" flag as specified in <see cref="CodabixFileWatcherFile(string, string?, bool, bool, bool, bool)"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool raiseOnInitialization;

        /// <summary>
        /// A cache variable to prevent multiple processings of the file's path via
        /// <see cref="System.IO.Path.GetFullPath(string)"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? cachedFullPath;

        /// <summary>
        /// An object that callers can set and use as desired.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object? tag;
        #endregion

        #region Functions (public)
        /// <summary>
        /// Initializes this instance with the provided parameters
        /// </summary>
        /// <param name="path">The path to the directory or file</param>
        /// <param name="filePattern">If this <see cref="CodabixFileWatcherFile"/> is a directory, then this allows filtering of the contained files to watch</param>
        /// <param name="preloadFileWhenChecking">Specifies whether to load the file contents after the file has changed</param>
        /// <param name="readWriteAccess">If <see langword="true"/> then the provided file is opened with read-write access and the <see cref="FileStream"/> will be passed to the file changed event handler</param>
        /// <param name="verifyPathAccess">Specified whether this file instance requests verify path access via the current <see cref="CodabixAccessSecurity"/> instance</param>
        /// <param name="raiseFileChangedOnInitialization">Specifies whether to raise a file change event after watching started. Watching starts either after <see cref="CodabixFileWatcher.Start"/> was fulfilled or after the file was added via <see cref="CodabixFileWatcher.AddFile(CodabixFileWatcherFile)"/>.</param>
        public CodabixFileWatcherFile(string path, string? filePattern = null, bool preloadFileWhenChecking = false,
            bool readWriteAccess = false, bool verifyPathAccess = false, bool raiseFileChangedOnInitialization = false)
        {
            // The path is kept exactly as given, relative or not. FullPath resolves it against the
            // current directory only on first access and then caches it, so the working directory
            // at that moment sets the absolute path for the rest of this instance's life.
            watchedPath = path;
            // Null is allowed and is the default. The pattern only matters when Path names a
            // directory.
            pattern = filePattern;
            // All options are readonly, so an instance's watching behavior cannot change after
            // construction. To change an option, create a new instance. Only Tag and the full-path
            // cache stay mutable.
            preload = preloadFileWhenChecking;
            // The preload and read-write flags are independent. Both can be set, and nothing here
            // rejects any combination.
            openReadWrite = readWriteAccess;
            verifyAccess = verifyPathAccess;
            // Every flag defaults to false, so a plain new CodabixFileWatcherFile(path) watches
            // without preloading, read-write opening, access checks or an initial change event.
            raiseOnInitialization = raiseFileChangedOnInitialization;
        }

        /// <summary>
        /// The path to the watched directory or file as specified in the constructor
        /// </summary>
        public string Path => watchedPath;

        /// <summary>
        /// If <see cref="Path"/> is a directory, then this specifies which files inside it to match for a change.
        /// </summary>
        public string? FilePattern => pattern;

        /// <summary>
        /// <inheritdoc cref="CodabixFileWatcherFile(string, string?, bool, bool, bool, bool)" path="/param[@name='preloadFileWhenChecking']"/>
        /// </summary>
        public bool PreloadFileWhenChecking => preload;

        /// <summary>
        /// <inheritdoc cref="CodabixFileWatcherFile(string, string?, bool, bool, bool, bool)" path="/param[@name='readWriteAccess']"/>
        /// </summary>
        public bool ReadWriteAccess => openReadWrite;

        /// <summary>
        /// <inheritdoc cref="CodabixFileWatcherFile(string, string?, bool, bool, bool, bool)" path="/param[@name='verifyPathAccess']"/>
        /// </summary>
        public bool VerifyPathAccess => verifyAccess;

        /// <summary>
        /// <inheritdoc cref="CodabixFileWatcherFile(string, string?, bool, bool, bool, bool)" path="/param[@name='raiseFileChangedOnInitialization']"/>
        /// </summary>
        public bool RaiseFileChangedOnInitialization => raiseOnInitialization;

        /// <summary>
        /// An object that callers can set and use as desired.
        /// </summary>
        public object? Tag { get => tag; set => tag = value; }
        #endregion

        #region Variables (internal)
        /// <summary>
        /// A cached version of <see cref="Path"/> that has passed <see cref="System.IO.Path.GetFullPath(string)"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string FullPath => cachedFullPath ??= System.IO.Path.GetFullPath(Path);
        #endregion
    }
}
