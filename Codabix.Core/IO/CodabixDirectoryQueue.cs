/*
 * Keeps a queue on disk, one file per item, named "<index>.<suffix>", where the index is the
 * integer before the first dot. Enqueue writes the item under the highest index in the directory
 * plus one. TryDequeue and TryPeek read the file with the lowest index, and TryDequeue then
 * deletes it. Files whose name yields no index are ignored. Each public operation first runs
 * CodabixPath.VerifyReadAccess or VerifyReadWriteAccess on the directory and performs the work
 * inside RunImpersonated. Enqueue and TryDequeue also hold syncLock so that, within one instance,
 * the index scan and the file write or delete are not interleaved.
 */
#nullable disable

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using Codabix.Security;
using Lorvirix;

namespace Codabix.IO
{
    [DebuggerDisplay("Count = {Count}")]
    public partial class CodabixDirectoryQueue<T> : IProducerConsumerCollection<T>, IReadOnlyCollection<T>
    {
        #region Members
        /// <summary>
        /// Reads one item back from an open file stream; used by every read path through
        /// DeserializeItem.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DeserializeDelegate deserialize;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DirectoryInfo directory;

        /// <summary>
        /// Optional; when null, files are named "&lt;index&gt;.serialize" and enumeration reads
        /// only files with that extension.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly RetrieveFileNameDelegate retrieveFileName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SerializeDelegate serialize;

        /// <summary>
        /// Guards only Enqueue and TryDequeue of this instance, not other instances or processes
        /// sharing the directory.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object syncLock = new object();
        #endregion

        #region Constructors
        /// <summary>
        /// Delegates to the three-argument overload for the directory, serializer and deserializer,
        /// then adds the file-name callback.
        /// </summary>
        public CodabixDirectoryQueue(string directoryPath, SerializeDelegate serialize, DeserializeDelegate deserialize, RetrieveFileNameDelegate retrieveFileName) : this(directoryPath, serialize, deserialize)
        {
            Guard.DenyNull(retrieveFileName, nameof(retrieveFileName));
            this.retrieveFileName = retrieveFileName;
        }

        public CodabixDirectoryQueue(DirectoryInfo directory, SerializeDelegate serialize, DeserializeDelegate deserialize)
        {
            Guard.DenyNull(directory, nameof(directory));
            Guard.DenyNull(serialize, nameof(serialize));
            Guard.DenyNull(deserialize, nameof(deserialize));
            this.directory = directory;
            this.serialize = serialize;
            this.deserialize = deserialize;
        }

        public CodabixDirectoryQueue(DirectoryInfo directory, SerializeDelegate serialize, DeserializeDelegate deserialize, RetrieveFileNameDelegate retrieveFileName) : this(directory, serialize, deserialize)
        {
            Guard.DenyNull(retrieveFileName, nameof(retrieveFileName));
            this.retrieveFileName = retrieveFileName;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Rescans the directory on every read, so the cost grows with the number of files.
        /// </summary>
        public int Count => CodabixPath.VerifyReadAccess(directory.FullName).RunImpersonated(CountCore);

        public DirectoryInfo Directory => directory;

        public bool IsEmpty => CodabixPath.VerifyReadAccess(directory.FullName).RunImpersonated(IsEmptyCore);

        object ICollection.SyncRoot
        {
            // No sync root is offered; callers cannot lock the collection externally.
            get { throw new NotSupportedException(); }
        }

        bool ICollection.IsSynchronized => false;
        #endregion

        #region Interface ICollection methods
        void ICollection.CopyTo(Array array, int index)
        {
            Guard.DenyNull(array, nameof(array));
            // Goes through the snapshot built by GetEnumeratorCore, so each item is deserialized
            // before copying.
            this.ToList().StaticCast<ICollection>().CopyTo(array, index);
        }
        #endregion

        #region Interface IEnumerable methods
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        #endregion

        #region Interface IProducerConsumerCollection<T> methods
        bool IProducerConsumerCollection<T>.TryAdd(T item)
        {
            // Enqueue either succeeds or throws, so a true result is the only outcome.
            Enqueue(item);
            return true;
        }

        bool IProducerConsumerCollection<T>.TryTake([MaybeNullWhen(false)] out T item) => TryDequeue(out item);
        #endregion

        #region Methods
        public void CopyTo(T[] array, int index)
        {
            Guard.DenyNull(array, nameof(array));
            this.ToList().CopyTo(array, index);
        }

        public void Enqueue(T item) => CodabixPath.VerifyReadWriteAccess(directory.FullName).RunImpersonated(() =>
        {
            // DirectoryInfo caches Exists; without Refresh a directory deleted or created since
            // the last check would be misreported.
            directory.Refresh();

            if (!directory.Exists)
            {
                directory.Create();
            }

            lock (syncLock)
            {
                // Starting at -1 makes the first item in an empty directory get index 0; with
                // files 0.serialize and 4.serialize the next index is 5.
                var number = -1;

                foreach (var f in directory.EnumerateFiles())
                {
                    var index = ExtractIndex(f.Name);

                    if (number < index)
                    {
                        number = index;
                    }
                }

                SerializeItem(item, number + 1);
            }
        });

        public IEnumerator<T> GetEnumerator() => CodabixPath.VerifyReadAccess(directory.FullName).RunImpersonated(GetEnumeratorCore);

        public bool TryDequeue([MaybeNullWhen(false)] out T result)
        {
            var item = default(T);

            var ret = CodabixPath.VerifyReadWriteAccess(directory.FullName).RunImpersonated(() =>
            {
                directory.Refresh();

                if (!directory.Exists)
                {
                    return false;
                }

                lock (syncLock)
                {
                    FileInfo file = null;
                    // Only files with index -1 are skipped, so the first file with a valid index
                    // always replaces int.MaxValue.
                    var minIdx = int.MaxValue;

                    foreach (var f in directory.EnumerateFiles())
                    {
                        var idx = ExtractIndex(f.Name);

                        if (idx != -1 && minIdx > idx)
                        {
                            file = f;
                            minIdx = idx;
                        }

                        // Index 0 is the lowest index Enqueue produces, so once it is found the
                        // rest of the scan is skipped.
                        if (minIdx == 0)
                        {
                            break;
                        }
                    }

                    if (file is not null)
                    {
                        var i = DeserializeItem(file);
                        // The item is deserialized before deletion so a failing read leaves the
                        // file in the queue.
                        file.Delete();
                        // Refresh updates the cached Exists; if the file still exists after
                        // Delete, the read item is dropped and false is returned.
                        file.Refresh();

                        if (!file.Exists)
                        {
                            item = i;
                            return true;
                        }
                    }
                }

                return false;
            });

            result = item;

            return ret;
        }

        public bool TryPeek([MaybeNullWhen(false)] out T result)
        {
            var item = default(T);

            var ret = CodabixPath.VerifyReadAccess(directory.FullName).RunImpersonated(() =>
            {
                // Unlike the other read paths, this creates the directory when it is missing
                // instead of treating it as empty.
                directory.Create();

                FileInfo file = null;
                var minIdx = int.MaxValue;

                foreach (var f in directory.EnumerateFiles())
                {
                    var idx = ExtractIndex(f.Name);

                    if (idx != -1 && minIdx > idx)
                    {
                        file = f;
                        minIdx = idx;
                    }

                    if (minIdx == 0)
                    {
                        break;
                    }
                }

                if (file is not null)
                {
                    item = DeserializeItem(file);
                    return true;
                }
                else
                {
                    return false;
                }
            });

            result = item;

            return ret;
        }

        public T[] ToArray() => this.ToList().ToArray();

        /// <summary>
        /// "3.serialize" gives 3; "12" (no dot), "a" (too short), ".x" (empty prefix) and "abc.txt"
        /// give -1.
        /// </summary>
        private int ExtractIndex(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length < 2)
            {
                return -1;
            }

            var index = name.IndexOf('.');

            if (index == -1)
            {
                return -1;
            }
            else if (int.TryParse(name[0..index], out var value))
            {
                return value;
            }
            else
            {
                return -1;
            }
        }

        private T DeserializeItem(FileInfo file)
        {
            // Retries on IOException only: the counter is checked after each failure, so there are
            // 21 attempts 10 ms apart before the exception is rethrown.
            for (var i = 0; ;)
            {
                try
                {
                    // Sharing Read plus the platform Delete flag lets other readers open the file,
                    // and lets it be deleted while it is open where the platform supports that.
                    using (var stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.Read | CodabixFileShares.Delete))
                    {
                        return deserialize(stream);
                    }
                }
                catch (IOException)
                {
                    if(i == 20)
                    {
                        throw;
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }

                i++;
            }
        }

        private void SerializeItem(T item, int index)
        {
            // Index 5 with no callback gives "5.serialize"; a callback returning "a.json" gives
            // "5.a.json"; a callback returning null also falls back to "serialize".
            var name = $"{index}." + (retrieveFileName?.Invoke(item) ?? "serialize");

            // FileMode.Create overwrites any existing file with the same name.
            using (var stream = File.Open(Path.Combine(directory.FullName, name), FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                serialize(item, stream);
            }
        }

        private int CountCore()
        {
            var file = default(FileInfo);
            var count = 0;

            directory.Refresh();

            // A missing directory counts as zero items rather than raising an error.
            if (directory.Exists)
            {
                foreach (var f in directory.EnumerateFiles())
                {
                    file = f;

                    if (ExtractIndex(file.Name) == -1)
                    {
                        continue;
                    }

                    count++;
                }
            }

            return count;
        }

        private bool IsEmptyCore()
        {
            var file = default(FileInfo);

            directory.Refresh();

            if (directory.Exists)
            {
                foreach (var f in directory.EnumerateFiles())
                {
                    file = f;

                    if (ExtractIndex(file.Name) == -1)
                    {
                        continue;
                    }

                    // Stops at the first file with a valid index instead of counting them all.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a snapshot: every item is deserialized eagerly in index order into a list, so
        /// later changes to the directory are not seen by the enumerator.
        /// </summary>
        private List<T>.Enumerator GetEnumeratorCore()
        {
            directory.Refresh();

            var list = new List<T>();

            if (directory.Exists)
            {
                IEnumerable<FileInfo> files = null;

                if (retrieveFileName is null)
                {
                    // Without a file-name callback only "*.serialize" files are read, whereas
                    // Count, IsEmpty and the dequeue scans consider any file with a numeric
                    // prefix.
                    files = directory.EnumerateFiles("*.serialize");
                }
                else
                {
                    files = directory.EnumerateFiles();
                }

                foreach (var item in files
                    .Select(f => new { File = f, Index = ExtractIndex(f.Name) })
                    .Where(f => f.Index != -1)
                    .OrderBy(f => f.Index)
                    .Select(f => DeserializeItem(f.File)))
                {
                    list.Add(item);
                }
            }

            return list.GetEnumerator();
        }
        #endregion

        #region Nested types
        public delegate T DeserializeDelegate(Stream stream);

        public delegate string RetrieveFileNameDelegate(T item);

        public delegate void SerializeDelegate(T item, Stream stream);
        #endregion
    }
}
