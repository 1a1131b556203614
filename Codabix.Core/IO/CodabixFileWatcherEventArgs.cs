namespace Codabix.IO
{

    /// <summary>
    /// Contains all data necessary for once file change notification.
    /// </summary>
    public class CodabixFileWatcherEventArgs : EventArgs
    {
        /// <summary>
        /// The <see cref="CodabixFileWatcherFile"/> that got a file changed for.
        /// </summary>
        public CodabixFileWatcherFile File { get; }

        /// <summary>
        /// The full file path. (Shouldn't be null, even if the watcher is watching a directory
        /// and a directory is added)
        /// </summary>
        public string FullFilePath { get; }

        /// <summary>
        /// What kind of change this was.
        /// </summary>
        public CodabixFileWatcherChangeType ChangeType { get; }

        /// <summary>
        /// If <see cref="CodabixFileWatcherFile.PreloadFileWhenChecking"/> the file's contents.
        /// Empty and non-null otherwise.
        /// </summary>
        public ArraySegment<byte> PreloadedFileContents { get; }

        /// <summary>
        /// The <see cref="FileStream"/> that this watcher instace is currently watching for modification
        /// if <see cref="CodabixFileWatcherFile.ReadWriteAccess"/> is provided. May be null.
        /// </summary>
        public FileStream FileStream { get; }

        /// <summary>
        /// Constructor for internal use with all parameters
        /// </summary>
        /// <param name="file">File that was changed</param>
        /// <param name="fullFilePath">Full path to the file that was changed</param>
        /// <param name="changeType">Type of the change</param>
        /// <param name="preloadedFileContents">Preloaded file's contents</param>
        /// <param name="fileStream">Provided FileStream</param>
        internal CodabixFileWatcherEventArgs(CodabixFileWatcherFile file, string fullFilePath, CodabixFileWatcherChangeType changeType, ArraySegment<byte> preloadedFileContents, FileStream fileStream)
        {
            // Every property is get-only, so these assignments fix the event's data for all
            // handlers. Nothing is validated or copied here.
            File = file;
            FullFilePath = fullFilePath;
            ChangeType = changeType;
            // ArraySegment is a struct that wraps the caller's array, so this is a view rather
            // than a copy. Later writes to that array show through to handlers.
            PreloadedFileContents = preloadedFileContents;
            // Stored as passed and may be null. This class never disposes the stream.
            FileStream = fileStream;
        }
    }
}
