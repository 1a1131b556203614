/*
 * Receives a backup from a client in binary chunks, stores it in a temporary file, and later hands
 * that file to the engine's backup provider for a restore. Each upload request reads one binary
 * message through ReadBlobAsync and appends it to backupUploadStream. It can also peek the backup
 * and keep the result in backupPeek. A restore request needs both of those fields to be set, so
 * the upload and its peek must come first. The restore is then scheduled under SyncLock,
 * isInitialized is set so no second restore can start, and every instance in Instances is
 * notified.
 */
using Codabix.Engine;
using Codabix.Engine.Backup;
using Codabix.Threading;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Codabix.Configuration;

namespace Codabix.Handlers.Configuration
{
    public partial class ConfigurationHandler
    {
        /// <summary>
        /// Turns a completion whose result is an Exception into a task that fails: a null result
        /// means success, and any other result is rethrown by ExceptionDispatchInfo.Throw so its
        /// original stack trace is kept.
        /// </summary>
        private sealed class CommandCompletionState
        {
            public TaskCompletionSource<Exception> completion;

            internal async Task RunCommands()
            {
                Exception error = await completion.Task;
                if (error != null)
                {
                    ExceptionDispatchInfo.Throw(error);
                }
            }
        }

        internal sealed partial class ChangeRegistry : ICodabixRuntimeLogListener
        {
            private readonly object SyncRoot;
            private readonly List<RuntimeLogEntry> Entries;
            private readonly List<Action<RuntimeLogEntry>> Callbacks;

            public ChangeRegistry()
            {
                SyncRoot = new object();
                Entries = new List<RuntimeLogEntry>();
                Callbacks = new List<Action<RuntimeLogEntry>>();
            }

            /// <summary>
            /// Accepts a category only when it compares at or above Info in the enum's order, so
            /// lower categories are rejected.
            /// </summary>
            public bool CanLog(CodabixRuntimeLogCategory category)
            {
                return category >= CodabixRuntimeLogCategory.Info;
            }
        }

        /// <summary>
        /// Returns null when no message arrives or when its flags are anything other than exactly
        /// Binary; callers treat null as invalid input.
        /// </summary>
        private async Task<Memory<byte>?> ReadBlobAsync(CancellationToken token)
        {
            PayloadBuffer? payload = await ReceiveMessageAsync(token);
            if (!payload.HasValue || payload.Value.GetFlags() != ChunkFlags.Binary)
            {
                return null;
            }

            return payload.Value.GetMemory();
        }

        /// <summary>
        /// Reads values either for the node alone or, when its effective type is a folder, for its
        /// direct children only. The completion source is assigned before the read starts, so the
        /// callback always has something to complete, even if it runs at once.
        /// RunContinuationsAsynchronously keeps awaiting code from running inline on the thread
        /// that completes it. onStart runs after the read is requested, and onFinally runs even
        /// when the awaited execution throws.
        /// </summary>
        private static async Task LoadConfigurationAsync(ICodabixNodeSession session, Action onFinally, Action onStart, TreeNode node)
        {
            var holder = new CompletionHolder();
            IEnumerable<TreeNode> nodes;
            if (CodabixNodeTypeExtensions.IsFolderNode(node.GetEffectiveNodeType()))
            {
                nodes = node.GetChildren();
            }
            else
            {
                nodes = new TreeNode[] { node };
            }

            holder.completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            session.ReadNodeValuesWithCallback((IEnumerable<ICodabixNode>)nodes, null, new CodabixReadValuesCompletedDelegate(holder.OnValuesRead));
            onStart();

            try
            {
                await session.ExecuteAsync(new Func<Task>(holder.WhenRead));
            }
            finally
            {
                onFinally();
            }
        }

        /// <summary>
        /// Does nothing when WorkerSignal is null, so repeated calls are harmless. The signal is
        /// released first so the worker can finish. It is disposed only after runningTask
        /// completes, so the worker never uses a disposed signal. Both fields are then cleared.
        /// </summary>
        private async Task ReleaseResourcesAsync()
        {
            if (WorkerSignal != null)
            {
                WorkerSignal.Release();
                await runningTask;
                WorkerSignal.Dispose();
                WorkerSignal = null;
                runningTask.Dispose();
                runningTask = null;
            }
        }

        private async Task RestoreBackupAsync(JObject document, CancellationToken token, long requestId)
        {
            var binding = new PeekBinding();
            binding.handler = this;

            // A true flag here starts the restore of an already uploaded file; any other value,
            // including a missing one, treats the message as an upload chunk.
            if ((bool?)document[StringTable.GetString2(-1202364656)] == true)
            {
                var keyHolder = new KeyHolder();
                if (backupUploadStream == null || backupPeek == null)
                {
                    throw new InvalidOperationException(StringTable.GetString2(-1202364480));
                }

                bool? keysFlag = (bool?)document[StringTable.GetString2(-1202347871)];
                // skipCachedKeys is false only when the flag is present and explicitly false. If
                // the flag is absent or true, null is passed instead of cachedKeys.
                bool skipCachedKeys = !(keysFlag.HasValue && !keysFlag.GetValueOrDefault());
                bool? logsFlag = (bool?)document[StringTable.GetString2(-1202347846)];
                bool includeLogfiles = logsFlag ?? false;

                CodabixBackupScanOptions options = CodabixBackupScanOptions.Default;
                if (includeLogfiles)
                {
                    options |= CodabixBackupScanOptions.Logfiles;
                }
                else
                {
                    options &= ~CodabixBackupScanOptions.Logfiles;
                }

                // Intersecting with the options the backup was created with removes anything the
                // backup lacks. For example, Logfiles is dropped even when requested if the backup
                // was made without it.
                if (backupPeek.DataIndex.CreationScanOptions.HasValue)
                {
                    options &= backupPeek.DataIndex.CreationScanOptions.Value;
                }

                keyHolder.key = Guid.NewGuid();

                // The isInitialized check and its assignment share this lock, so two concurrent
                // requests cannot both schedule a restore.
                lock (SyncLock)
                {
                    if (isInitialized)
                    {
                        throw new InvalidOperationException(StringTable.GetString2(-1202347696));
                    }

                    ICodabixBackupProvider provider = CodabixEngine.GetBackupProvider();
                    provider.ScheduleRestoreBackup(
                        backupUploadStream,
                        options,
                        skipCachedKeys ? null : cachedKeys,
                        CachedDelegates.FlushAction ??= new Action(CachedDelegates.Instance.CloseAllSessions),
                        new Action<Exception>(keyHolder.OnRestoreCompleted));

                    isInitialized = true;
                    lastError = null;
                    // The provider now holds the stream, so the field is cleared and a new restore
                    // needs a fresh upload.
                    backupUploadStream = null;

                    var notification = new JObject
                    {
                        [StringTable.GetString2(-1202369825)] = StringTable.GetString2(-1202347764),
                        [StringTable.GetString2(-1202359063)] = new JObject
                        {
                            [StringTable.GetString2(-1202369789)] = StringTable.GetString2(-1202347748),
                            [StringTable.GetString2(-1202347728)] = keyHolder.key.ToString(),
                        },
                    };

                    foreach (ConfigurationHandler instance in Instances)
                    {
                        instance.SaveJson(notification);
                    }

                    // The requester gets an empty reply only after every instance has been sent
                    // the notification carrying the new key.
                    SendMessage(requestId, new JObject());
                }

                return;
            }

            // Any upload chunk invalidates the earlier peek, so a restore cannot run against
            // settings from a different file.
            backupPeek = null;
            Memory<byte>? data = await ReadBlobAsync(token);
            if (!data.HasValue)
            {
                throw new InvalidDataException();
            }

            bool isFirstChunk = (bool)document[StringTable.GetString2(-1202364633)];
            bool includeSettings = (bool)document[StringTable.GetString2(-1202364619)];
            if (!isFirstChunk && backupUploadStream == null)
            {
                throw new InvalidOperationException(StringTable.GetString2(-1202364480));
            }

            // A first chunk either creates a new temporary file or truncates the existing one, so
            // a repeated upload starts from zero bytes.
            if (isFirstChunk)
            {
                if (backupUploadStream == null)
                {
                    var nameHolder = new NameHolder();
                    nameHolder.name = Path.GetTempPath() + Guid.NewGuid().ToString() + StringTable.GetString2(-1202364510);
                    backupUploadStream = await CodabixSimpleThreadPool.RunUserWorkItemAsync<FileStream>(new Func<FileStream>(nameHolder.CreateFile));
                }
                else
                {
                    backupUploadStream.Seek(0L, SeekOrigin.Begin);
                    backupUploadStream.SetLength(0L);
                }
            }

            // The length is checked before this chunk is written, so the limit applies to the data
            // already stored.
            if (backupUploadStream.Length > 1073741824L)
            {
                throw new InvalidOperationException(StringTable.GetString2(-1202364497));
            }

            await backupUploadStream.WriteAsync((ReadOnlyMemory<byte>)data.Value, default(CancellationToken));

            var result = new JObject();
            // Peeking runs on the thread pool, and its result becomes backupPeek, which the
            // restore branch requires.
            if (includeSettings)
            {
                binding.peek = null;
                await CodabixSimpleThreadPool.RunUserWorkItemAsync(new Action(binding.PeekBackup));
                backupPeek = binding.peek;

                CodabixBackupPeek peek = binding.peek;
                CodabixBackupScanOptions? scanOptions = peek.DataIndex.CreationScanOptions;
                var info = new JObject();
                info[StringTable.GetString2(-1202347919)] = peek.DataIndex.CreationEngineVersion;
                info[StringTable.GetString2(-1202348019)] = ((DateTimeOffset)peek.DataIndex.CreationDate).ToUnixTimeMilliseconds();
                info[StringTable.GetString2(-1202348002)] = peek.ProjectSettings.ProjectName;
                // Each of these flags is false when the backup records no creation scan options.
                info[StringTable.GetString2(-1202347984)] = scanOptions.HasValue && Codabix.Engine.Backup.EnumExtensions.IsSet(scanOptions.GetValueOrDefault(), CodabixBackupScanOptions.SecurityKeys);
                info[StringTable.GetString2(-1202347827)] = scanOptions.HasValue && Codabix.Engine.Backup.EnumExtensions.IsSet(scanOptions.GetValueOrDefault(), CodabixBackupScanOptions.HistoryValues);
                info[StringTable.GetString2(-1202347799)] = scanOptions.HasValue && Codabix.Engine.Backup.EnumExtensions.IsSet(scanOptions.GetValueOrDefault(), CodabixBackupScanOptions.Logfiles);
                info[StringTable.GetString2(-1202347778)] = CodabixProjectSettings.Instance.IsDangerous;
                result[StringTable.GetString2(-1202347937)] = info;
            }

            SendMessage(requestId, result);
        }
    }
}
