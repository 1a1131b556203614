/*
 * Applies a CSV exchange configuration from the plugin's settings file to the Codabix node tree.
 * StartCore records the active instance and subscribes to the host's PluginStarted event. That
 * event, and OnSettingsFileChanged through the entity task scheduler, both lead to
 * ApplySettingsFile. It reads the file into CsvPluginSettings. Then, inside one node lock and
 * transaction, it creates or reuses a channel node per CSV line, rewrites its file settings,
 * triggers, actions and position-matched columns, and sets activation. On success it backs up and
 * deletes the file and commits; errors are logged, and one raised before the delete leaves the
 * file in place.
 */
using Codabix.Configuration;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.Plugin;
using Codabix.Security;
using Codabix.Threading;
using Lorvirix;

namespace Codabix.CsvExchangePlugin
{
    [CodabixPlugin("dc48c642-93f5-4537-aaed-a57465126c76")]
    public class CsvPlugin : CodabixPlugin<CsvPluginSettings>, ICodabixExchangeProvider
    {
        /// <summary>
        /// Opts out of the host's settings backup, yet ApplySettingsFile still calls
        /// CreateSettingsFileBackup explicitly after applying.
        /// </summary>
        public override bool AllowSettingsBackup => false;

        /// <summary>
        /// Set in StartCore and returned by GetActiveInstance, which yields null before the first
        /// start; volatile, so a read on another thread sees the latest assignment.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private static volatile CsvPlugin activeInstance;

        internal static CsvPlugin GetActiveInstance() => activeInstance;

        /// <summary>
        /// Contributes CsvExchange as the only entity type of this plugin.
        /// </summary>
        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            yield return typeof(CsvExchange);
        }

        protected override void StartCore()
        {
            // Published before base startup, so code running during the rest of startup can
            // already reach this instance through GetActiveInstance.
            activeInstance = this;

            base.StartCore(false);

            // From now on, every PluginStarted event the host raises runs ApplySettingsFile
            // through OnHostPluginStarted.
            Host.PluginStarted += OnHostPluginStarted;
        }

        protected override void OnSettingsFileChanged()
        {
            // Queues the apply on the entity task scheduler rather than running it on the caller's
            // thread.
            CodabixEntityTaskScheduler.Schedule(ApplySettingsFile);
        }

        /// <summary>
        /// Loads the settings file if one exists and applies each CSV line to the exchange's
        /// channel nodes inside a single node-lock transaction. It does nothing when no file is
        /// found or no CsvExchange exists. Any catchable exception, such as a missing node, stops
        /// the remaining lines and is logged. The transaction is then not committed, and an
        /// exception before the delete leaves the file on disk.
        /// </summary>
        private void ApplySettingsFile()
        {
            string? clFilePath = null;
            FileStream? clFileStream = null;

            ICodabixNodeService clService = GetService<ICodabixNodeService>();

            try
            {
                (string? filepath, FileStream? stream) = OpenSettingsFileStreamIfExists();
                clFilePath = filepath;
                clFileStream = stream;
                // No settings file means there is nothing to apply, and the inner finally is never
                // entered, so there is nothing to dispose.
                if (clFileStream == null) return;

                try
                {
                    CodabixRuntimeLog.LogInfo($@"Load settings from file ""{clFilePath}"".");

                    // Settings.Read replaces the in-memory list of CSV lines with this file's
                    // contents, so the loop below sees only these lines.
                    CodabixSettingsXDocumentData clSettingsData = CodabixSettingsXDocumentData.Load(clFileStream);
                    Settings.Read(clSettingsData);

                    using ICodabixNodeLock clLock = clService.EnterLock();
                    using ICodabixNodeLockAccessLevelContext clLockAccessLevelContext = clLock.EnterAccessLevel();
                    using ICodabixNodeLockTransaction clLockTransaction = clLock.BeginTransaction();

                    // Only the first CsvExchange is configured. If none exists, the method leaves
                    // through the using blocks without a commit, and the settings file stays.
                    CsvExchange? clExchange = GetService<ICodabixExchangeService>().GetExchange<CsvExchange>().FirstOrDefault();
                    if (clExchange == null) return;

                    _ = clExchange.Binding.Node;
                    _ = clExchange.Binding.Service;

                    // Parent node of all line nodes; each CSV line maps to one child of it,
                    // matched by name.
                    ICodabixNode clExchangeNode = clExchange.Channels.Binding.Node;

                    // GetItems returns the live list that Read just filled, so the list is re-read
                    // on each pass.
                    for (int clIndex = 0; clIndex < Settings.GetItems().Count; clIndex++)
                    {
                        CsvSyncJob clCsvLine = Settings.GetItems()[clIndex];

                        // Lines without an Id are named by their one-based position: index 0
                        // becomes "CsvLine1" and index 2 becomes "CsvLine3". Reordering id-less
                        // lines therefore maps them onto different existing nodes.
                        string clNodeName = clCsvLine.Id ?? "CsvLine" + (clIndex + 1).ToInvariantString();

                        // An existing node is reused, so applying the same file again updates a
                        // channel instead of creating a duplicate.
                        ICodabixNode? clLineNode = clExchangeNode.FindNode(clNodeName);
                        if (clLineNode == null)
                        {
                            clLineNode = clLock.CreateNode(new CodabixNodeStructure
                            {
                                Name = clNodeName,
                                ParentIdentifier = clExchangeNode.Identifier,
                                Type = CodabixNodeType.Generic
                            });
                        }

                        // First throws if the exchange has no channel bound to this node; the
                        // outer catch then logs the error.
                        CsvExchangeChannel clChannel = clExchange.Channels.First(clC => clC.Binding.Node.Identifier == clLineNode.Identifier);
                        clChannel.Save(); // creates the nodes of a new line (settings, triggers, columns)

                        CsvChannelSettings clChannelFileSettings = (CsvChannelSettings)clChannel.Settings;
                        // The path goes through ParseServerPath, so a relative local path is
                        // placed under the plugin's data directory.
                        clChannelFileSettings.FilePath = ParseServerPath(clCsvLine.File.StorageType, clCsvLine.File.Path);
                        clChannelFileSettings.HasHeader = clCsvLine.File.HasHeader;
                        clChannelFileSettings.ColumnSeparator = clCsvLine.File.ColumnSeparator.ToString();
                        // These enum casts go by numeric value, so each source enum's members must
                        // stay in the same order as those of FileSyncMode and FileStorageType.
                        clChannelFileSettings.SyncMode = (FileSyncMode)clCsvLine.SyncMode;
                        clChannelFileSettings.SyncInterval = clCsvLine.File.SyncInterval;
                        clChannelFileSettings.StorageType = (FileStorageType)clCsvLine.File.StorageType;
                        // A missing server, user name or password is stored as an empty string,
                        // and the password is encrypted before it is stored.
                        clChannelFileSettings.Server = clCsvLine.File.Server ?? string.Empty;
                        clChannelFileSettings.Username = clCsvLine.File.Username ?? string.Empty;
                        clChannelFileSettings.Password = CodabixPasswordSecurity.Instance.EncryptPassword(clCsvLine.File.Password ?? string.Empty);
                        clChannelFileSettings.Save();

                        // Before- and after-sync actions are cast by numeric value to
                        // FileSyncAction; their move targets are path-parsed and default to an
                        // empty string.
                        clChannelFileSettings.SyncActions.BeforeSync = (FileSyncAction)clCsvLine.BeforeSyncAction;
                        clChannelFileSettings.SyncActions.BeforeSyncMoveTo = ParseServerPath(clCsvLine.File.StorageType, clCsvLine.BeforeSyncMoveTo) ?? string.Empty;
                        clChannelFileSettings.SyncActions.AfterSync = (FileSyncAction)clCsvLine.AfterSyncAction;
                        clChannelFileSettings.SyncActions.AfterSyncMoveTo = ParseServerPath(clCsvLine.File.StorageType, clCsvLine.AfterSyncMoveTo) ?? string.Empty;
                        clChannelFileSettings.SyncActions.Save();

                        ICodabixNode clTriggerNode = clChannel.Triggers.Binding.Node;

                        // Every existing trigger is deleted and rebuilt from the file, so triggers
                        // that are absent from the file disappear on each apply.
                        foreach (ICodabixNode clChildNode in clTriggerNode.Children.ToArray())
                        {
                            clLock.DeleteNode(clChildNode.Identifier);
                        }

                        // Names the new trigger nodes Trigger1, Trigger2 and so on, in file order.
                        int clTriggerIndex = 0;

                        // Each trigger arrives as a tuple; its node identity is used only by the
                        // write-node-value kinds below.
                        foreach ((TriggerType clTriggerType, int clTriggerInterval, string clTriggerNodeIdentity, string clTriggerValue, string? clActionValue, string? clActionNodeIdentity) in clCsvLine.Triggers)
                        {
                            ICodabixNode clTriggerItem = clLock.CreateNode(new CodabixNodeStructure
                            {
                                Name = "Trigger" + (clTriggerIndex + 1).ToInvariantString(),
                                ParentIdentifier = clTriggerNode.Identifier,
                                Type = CodabixNodeType.Generic
                            });

                            // Finds the trigger entity whose binding matches the node just
                            // created; First throws if none matches.
                            CsvTriggerEntity clTrigger = clChannel.Triggers.First(clT => clT.Binding.Node.Identifier == clTriggerItem.Identifier);
                            clTrigger.Condition = clTriggerType;
                            clTrigger.Interval = clTriggerInterval;
                            clTrigger.Value = clTriggerValue;
                            clTrigger.Save();

                            ICodabixNode? clActionTargetNode = null;

                            // For both write-node-value kinds, the trigger's "Node" child is
                            // linked to the node named by the identity. A missing node throws and
                            // aborts the whole apply.
                            if (clTriggerType is TriggerType.WriteNodeValue or TriggerType.WriteNodeValueOrAlways)
                            {
                                clActionTargetNode = clLock.FindNode(clTriggerNodeIdentity);
                                if (clActionTargetNode == null)
                                {
                                    throw new Exception(@"Node """ + clTriggerNodeIdentity + @""" not found.");
                                }

                                ICodabixNode clTriggerNodeProperty = clTrigger.Binding.Node.FindNode("Node")!;
                                clLock.LinkNode(clTriggerNodeProperty.Identifier, clActionTargetNode.Identifier);
                            }

                            // All four action lists are emptied before any action is recreated, so
                            // no old action survives a reapply.
                            foreach (ICodabixNode clChildNode in clTrigger.BeforeReadActions.Binding.Node.Children.ToArray())
                            {
                                clLock.DeleteNode(clChildNode.Identifier);
                            }

                            foreach (ICodabixNode clChildNode in clTrigger.AfterReadActions.Binding.Node.Children.ToArray())
                            {
                                clLock.DeleteNode(clChildNode.Identifier);
                            }

                            foreach (ICodabixNode clChildNode in clTrigger.BeforeWriteActions.Binding.Node.Children.ToArray())
                            {
                                clLock.DeleteNode(clChildNode.Identifier);
                            }

                            foreach (ICodabixNode clChildNode in clTrigger.AfterWriteActions.Binding.Node.Children.ToArray())
                            {
                                clLock.DeleteNode(clChildNode.Identifier);
                            }

                            // Only plain WriteNodeValue triggers that carry an action value get an
                            // after-write action; WriteNodeValueOrAlways triggers get none, even
                            // when a value is given.
                            if (clTriggerType == TriggerType.WriteNodeValue && clActionValue != null)
                            {
                                ICodabixNode clTriggerActionNode = clLock.CreateNode(new CodabixNodeStructure
                                {
                                    Name = "Action",
                                    ParentIdentifier = clTrigger.AfterWriteActions.Binding.Node.Identifier,
                                    Type = CodabixNodeType.Generic
                                });

                                TriggerActionEntity clAction = clTrigger.AfterWriteActions.First(clA => clA.Binding.Node.Identifier == clTriggerActionNode.Identifier);
                                clAction.Value = clActionValue;
                                clAction.Save();

                                ICodabixNode clTargetNode;

                                // Without its own node identity, the action targets the trigger's
                                // node. That node is non-null here, because the WriteNodeValue
                                // branch above either resolved it or threw.
                                if (clActionNodeIdentity == null)
                                {
                                    clTargetNode = clActionTargetNode!;
                                }
                                else
                                {
                                    clTargetNode = clLock.FindNode(clActionNodeIdentity);
                                    if (clTargetNode == null)
                                    {
                                        throw new Exception(@"Node """ + clActionNodeIdentity + @""" not found.");
                                    }
                                }

                                ICodabixNode clActionChildElementNode = clAction.Binding.Node.FindNode("Node")!;
                                clLock.LinkNode(clActionChildElementNode.Identifier, clTargetNode.Identifier);
                            }

                            clTriggerIndex++;
                        }

                        // Existing column entities in their current order; they are matched to the
                        // file's columns by position, not by name.
                        BoundEntity[] clChannelFileColumns = CsvExchangeChannel.GetColumns(clChannel.Columns).ToArray();

                        int clMaxColumns = 0;
                        // Pairs each column with its index and takes the largest index plus one,
                        // which equals the column count: indices 0, 1 and 2 give 3. An empty
                        // column list leaves 0, so every existing column is deleted below.
                        if (clCsvLine.File.Columns.Any()) clMaxColumns = clCsvLine.File.Columns.Select((clC, clI) => (clC, clI)).Max(clI => clI.clI) + 1;

                        for (int clColumnIndex = 0; clColumnIndex < clMaxColumns; clColumnIndex++)
                        {
                            // The existing column at this position, or null when the file defines
                            // more columns than the channel has.
                            BoundEntity? clChannelFileColumn =
                                clColumnIndex < clChannelFileColumns.Length ?
                                    clChannelFileColumns[clColumnIndex] : null;
                            // The file's column at the same index; it is null only when that entry
                            // itself is null.
                            ExchangeRuleSettings? clCsvColumn = clCsvLine.File.Columns.Where((_, clI) => clI == clColumnIndex).FirstOrDefault();

                            CodabixNodeStructure clCodabixNodeStructure = new CodabixNodeStructure();

                            ICodabixNode? clColumnNode = null;
                            ICodabixNode clChannelColumnNode;

                            if (clCsvColumn == null)
                            {
                                // Uses the zero-based index, so an undefined first column shows as
                                // "Column 0 (not defined)".
                                clCodabixNodeStructure.DisplayName = @"Column " + clColumnIndex.ToInvariantString() + @" (not defined)";
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(clCsvColumn.Name))
                                {
                                    clCodabixNodeStructure.DisplayName = clCsvColumn.Name;
                                }

                                // Without a timestamp kind, the column carries a node value, so
                                // its node path must resolve or the whole apply aborts.
                                if (!clCsvColumn.TimestampKind.HasValue)
                                {
                                    clColumnNode = clLock.FindNode(clCsvColumn.NodePath);
                                    if (clColumnNode == null) throw new Exception($@"Node ""{clCsvColumn.NodePath}"" not found.");

                                    if (clCsvColumn.TimeFormat != null) clCodabixNodeStructure.Format = clCsvColumn.TimeFormat;
                                }
                                else
                                {
                                    // Timestamp columns take their format from TimestampFormat and
                                    // a fixed name for the kind of timestamp; no node is looked up
                                    // for them.
                                    if (clCsvColumn.TimestampFormat != null) clCodabixNodeStructure.Format = clCsvColumn.TimestampFormat;

                                    if (clCsvColumn.TimestampKind == TimestampKind.CreationTimestamp) clCodabixNodeStructure.Name = "Timestamp:Creation";
                                    else if (clCsvColumn.TimestampKind == TimestampKind.TriggerTimestamp) clCodabixNodeStructure.Name = "Timestamp:Trigger";
                                }
                            }

                            // A new column node takes its zero-based position as its name unless a
                            // timestamp name was set, so the third column becomes "Column2". It is
                            // created as a string channel value under the channel's Columns node.
                            if (clChannelFileColumn == null)
                            {
                                if (!clCodabixNodeStructure.NameIsSet) clCodabixNodeStructure.Name = @"Column" + clColumnIndex.ToInvariantString();
                                clCodabixNodeStructure.Type = CodabixNodeType.ChannelValue;
                                clCodabixNodeStructure.ValueType = CodabixTypes.String;
                                clCodabixNodeStructure.ParentIdentifier = clChannel.Columns.Binding.Node.Identifier;

                                clChannelColumnNode = clLock.CreateNode(clCodabixNodeStructure);
                            }
                            else
                            {
                                // An existing column node is updated in place with the structure
                                // built above.
                                clChannelColumnNode = clChannelFileColumn.Binding.Node;

                                clLock.UpdateNode(clChannelColumnNode.Identifier, clCodabixNodeStructure);
                            }

                            // Timestamp columns and undefined columns pass a null link target
                            // here, because no node was looked up for them.
                            clLock.LinkNode(clChannelColumnNode.Identifier, clColumnNode?.Identifier);
                        }

                        // Existing columns beyond the file's column count are deleted: with five
                        // existing columns and three defined, the fourth and fifth are removed.
                        for (int clRemoveIndex = clMaxColumns; clRemoveIndex < clChannelFileColumns.Length; clRemoveIndex++)
                        {
                            clLock.DeleteNode(clChannelFileColumns[clRemoveIndex].Binding.Node.Identifier);
                        }

                        // The channel is always saved as inactive first, so an active line goes
                        // through an off-then-on change carrying its new settings.
                        clChannel.Control.IsActive = false;
                        clChannel.Control.Save();

                        if (clCsvLine.Active)
                        {
                            clChannel.Control.IsActive = true;
                            clChannel.Control.Save();
                        }
                    }

                    try
                    {
                        // Backup failures are swallowed, so they cannot skip the delete and commit
                        // that follow.
                        Host.CreateSettingsFileBackup(this);
                    }
                    catch (Exception clBackupException) when (clBackupException.CanCatch())
                    {
                        // Ignore
                    }

                    File.Delete(clFilePath);

                    // The commit is the last step; any earlier exception skips it.
                    clLockTransaction.Commit();
                }
                finally
                {
                    // Runs on every path after the stream was opened, including the early return
                    // when no exchange exists.
                    clFileStream.Dispose();
                }
            }
            catch (Exception clE) when (clE.CanCatch())
            {
                // Logs only the exception message; any CSV lines after the failing one are not
                // applied.
                CodabixRuntimeLog.LogError(@"Could not configure exchange channel. Error: " + clE.Message);
            }
        }

        /// <summary>
        /// Returns null or empty paths, and paths starting with "%", unchanged. A relative local
        /// path such as "in.csv" becomes "%plugin%%/" + Host.RelativeDataDirectory + "%/in.csv".
        /// Rooted local paths and all non-local paths pass through as given.
        /// </summary>
        private string? ParseServerPath(CsvFileType clCsvFileType, string? clPath)
        {
            if (string.IsNullOrEmpty(clPath))
            {
                return clPath;
            }

            // The prefix added below starts with "%", so this check makes a second pass over an
            // already parsed path return it unchanged.
            if (clPath.StartsWith("%", StringComparison.Ordinal))
            {
                return clPath;
            }

            if (clCsvFileType == CsvFileType.LocalFile && !Path.IsPathRooted(clPath))
            {
                clPath = $"%plugin%%/{Host.RelativeDataDirectory}%/{clPath}";
            }

            return clPath;
        }

        /// <summary>
        /// Runs the apply synchronously on the event's thread, for every plugin start the host
        /// reports, without looking at the event arguments.
        /// </summary>
        private void OnHostPluginStarted(object? sender, CodabixPluginEventArgs e)
        {
            ApplySettingsFile();
        }
    }
}
