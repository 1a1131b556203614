using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Codabix.Common;
using Codabix.Engine;
using Codabix.Handlers.Configuration.DbConfig.Customer;
using Codabix.Threading;
using Codabix.Utils;
using Lorvirix;
using Newtonsoft.Json.Linq;

namespace Codabix.Handlers.Configuration
{
    // One WebSocket session of the configuration protocol (the "/syncer" route, BackupHandler): the message loop,
    // the worker that pushes the runtime log to the client, and the reads behind RequestAsync.
    public partial class ConfigurationHandler
    {
        /// <summary>The key of the request id in a request and of the form field with the CSRF token in a backup download form.</summary>
        internal const string RequestIdKey = "ObjectId";

        internal const string CsrfTokenKey = "csrftoken";

        /// <summary>The token a backup download form must carry (sent to every configuration session when it starts).</summary>
        private static readonly string CsrfToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

        private readonly NodeService nodeManager;

        /// <summary>The signal that stops the worker of the session (<see cref="StartWorker"/>).</summary>
        private SemaphoreSlim WorkerSignal
        {
            get => this.workerSignal;
            set => this.workerSignal = value;
        }

        /// <summary>The message loop of a session: reads the requests one after the other and sends the responses.</summary>
        private async Task RunMessageLoopAsync(CancellationToken cancellationToken)
        {
            lock (SyncLock)
            {
                if (isStopping)
                {
                    return;
                }

                Instances.Add(this);
            }

            try
            {
                this.SaveJson(new JObject
                {
                    ["Type"] = "Session",
                    ["BuildId"] = BuildId,
                    ["CsrfToken"] = CsrfToken,
                });

                this.StartWorker();

                while (true)
                {
                    JObject? message = await this.ReadJsonMessageAsync(cancellationToken);
                    if (message is null)
                    {
                        break;
                    }

                    long requestId = (long?)message[RequestIdKey] ?? ++this.lastSequence;
                    if ((string?)message[StringTable.GetString2(-1202369789)] == StringTable.GetString2(-1202369394))
                    {
                        // a backup upload: the next messages are its chunks
                        this.isUploadingBackup = true;
                    }

                    JObject? response;
                    try
                    {
                        response = await this.RequestAsync(requestId, message, cancellationToken);
                    }
                    catch (Exception ex) when (ex.CanCatch() && !cancellationToken.IsCancellationRequested)
                    {
                        this.SaveJson(new JObject
                        {
                            ["Type"] = "AppendToMessageTable",
                            ["ObjectId"] = requestId,
                            ["Error"] = ex.Message,
                        });
                        continue;
                    }

                    if (response is not null)
                    {
                        this.SendMessage(requestId, response);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // the connection was closed
            }
            finally
            {
                lock (SyncLock)
                {
                    Instances.Remove(this);
                }

                await this.ReleaseResourcesAsync();
                await this.DisposeCachesAsync();
            }
        }

        /// <summary>Reads the records of a database datasource (all, one by id, or the ones below a parent).</summary>
        private Task<JArray> ReadConfigurationFromDbAsync(DbConnection connection, ProjectContext datasource, long? objectId, long? parentId, string? parentColumn, string? action, string? initialAction)
        {
            return this.QueryConfigObjectsAsync(datasource, action, objectId, parentId, parentColumn, connection, initialAction);
        }

        /// <summary>Reads the history values of a node (the parent) as records of the history value datasource.</summary>
        private async Task<JArray> ReadConfigurationAsync(ProjectContext datasource, ICodabixNodeSession session, Action beginCallback, Action endCallback, long? objectId, long? parentId, string? action, string? initialAction)
        {
            var result = new JArray();
            if (!parentId.HasValue)
            {
                return result;
            }

            ICodabixNode? node = session.Resolve(parentId.Value, false);
            if (node is null)
            {
                throw new ArgumentException($"{StringTable.GetString2(-1202368611)}{parentId.Value}{StringTable.GetString2(-1202379972)}");
            }

            // the history database is read outside of the node lock (the newest 1000 values)
            endCallback();
            List<CodabixStoredNodeValue> values;
            try
            {
                values = await CodabixSimpleThreadPool.RunUserWorkItemAsync(() => this.nodeManager.ReadHistoryValuesCore(node, null, null, 1000, true).ToList());
            }
            finally
            {
                beginCallback();
            }

            var loader = datasource.GetObjectToReadValuesFromDatabase();
            long index = 0;
            foreach (var value in values)
            {
                index++;
                if (objectId.HasValue && objectId.Value != index)
                {
                    continue;
                }

                var record = (HistoryValue)loader.CreateObject();
                record.id = index;
                record.Status = value.Status.ToString();
                record.CreationTimestamp = value.Timestamp;
                record.ReceiveTimestamp = value.ReceiveTimestamp;
                record.Value = FormatNodeValue(node, value);

                var json = new JObject();
                loader.AppendValueToConfig(this.nodeManager, record, json, action, initialAction);
                result.Add(json);
            }

            return result;
        }

        /// <summary>Checks the CSRF token of a backup download form.</summary>
        private static void ValidateCsrfToken(HtmlFormParameters formParameters)
        {
            string? token = formParameters[CsrfTokenKey];
            if (token is null || !CryptographicOperations.FixedTimeEquals(
                    System.Text.Encoding.UTF8.GetBytes(token), System.Text.Encoding.UTF8.GetBytes(CsrfToken)))
            {
                throw new UnauthorizedAccessException("Invalid CSRF token.");
            }
        }

        /// <summary>
        /// The worker of a session: while the session runs, it pushes the entries of the runtime log to the client
        /// (ConfigurationChangeWatcher); <see cref="ReleaseResourcesAsync"/> stops it.
        /// </summary>
        private sealed class ConnectionGate
        {
            public ConfigurationHandler Owner;

            public JObject? Payload;

            public SemaphoreSlim Gate;

            private ConfigurationChangeWatcher? watcher;

            /// <summary>Sets up the watcher before the worker starts (so that no entry logged from now on is lost).</summary>
            public void Prepare()
            {
                ChangeRegistry? registry = changeRegistry;
                if (registry is null)
                {
                    return;
                }

                this.watcher = new ConfigurationChangeWatcher(this.Owner, registry, this.Send, IsStopping);
                this.watcher.Start();
            }

            private void Send(JObject entries)
            {
                this.Payload = entries;
                this.Owner.SaveJson(new JObject
                {
                    [StringTable.GetString2(-1202369825)] = "runtimelog",
                    [StringTable.GetString2(-1202359063)] = entries,
                });
            }

            private static bool IsStopping()
            {
                lock (SyncLock)
                {
                    return isStopping;
                }
            }

            public async Task RunAsync()
            {
                try
                {
                    await this.Gate.WaitAsync();
                }
                finally
                {
                    this.watcher?.Dispose();
                }
            }
        }

        internal sealed partial class ChangeRegistry
        {
            private const int MaxEntries = 1000;

            /// <summary>Starts collecting the runtime log.</summary>
            public void Start()
            {
                CodabixRuntimeLog.AddLogListener(this);
            }

            public void Stop()
            {
                CodabixRuntimeLog.RemoveLogListener(this);
                lock (SyncRoot)
                {
                    Callbacks.Clear();
                }
            }

            public void Log(string text, CodabixRuntimeLogCategory category, DateTime logDate)
            {
                var entry = new RuntimeLogEntry(text, category, logDate);
                Action<RuntimeLogEntry>[] callbacks;
                lock (SyncRoot)
                {
                    Entries.Add(entry);
                    if (Entries.Count > MaxEntries)
                    {
                        Entries.RemoveRange(0, Entries.Count - MaxEntries);
                    }

                    callbacks = Callbacks.ToArray();
                }

                foreach (var callback in callbacks)
                {
                    callback(entry);
                }
            }

            /// <summary>Gets the entries logged so far and calls the callback with each entry logged from now on.</summary>
            public RuntimeLogEntry[] Subscribe(Action<RuntimeLogEntry> callback)
            {
                lock (SyncRoot)
                {
                    Callbacks.Add(callback);
                    return Entries.ToArray();
                }
            }

            public void Unsubscribe(Action<RuntimeLogEntry> callback)
            {
                lock (SyncRoot)
                {
                    Callbacks.Remove(callback);
                }
            }
        }

        internal sealed partial class RuntimeLogEntry
        {
            public RuntimeLogEntry(string message, CodabixRuntimeLogCategory category, DateTime timestamp)
            {
                this.id = Guid.NewGuid();
                this.message = message;
                this.category = category;
                this.timestamp = timestamp;
            }

            public JObject ToJson()
            {
                return new JObject
                {
                    ["id"] = this.id.ToString("D"),
                    ["category"] = this.category.ToString(),
                    ["message"] = this.message,
                    ["timestamp"] = new DateTimeOffset(DateTime.SpecifyKind(this.timestamp, DateTimeKind.Utc)).ToUnixTimeMilliseconds(),
                };
            }
        }
    }
}
