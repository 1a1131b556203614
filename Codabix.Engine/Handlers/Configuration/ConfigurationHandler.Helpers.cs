using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Codabix;
using Codabix.Engine;
using Codabix.Engine.Backup;
using Codabix.NodeConfiguration.ContextMenu;
using Lorvirix;
using Lorvirix.Licensing;
using Newtonsoft.Json.Linq;

namespace Codabix.Handlers.Configuration
{
    // The small state holders the request code of the ConfigurationHandler uses (callbacks and their state).
    public partial class ConfigurationHandler
    {
        /// <summary>The callbacks that need no state.</summary>
        private sealed class CachedDelegates
        {
            public static readonly CachedDelegates Instance = new CachedDelegates();

            /// <summary>The callback that runs before a backup is restored (the engine stops).</summary>
            public static Action FlushAction;

            /// <summary>A value of a wizard step (JSON) as the wizard gets it (an array, such as an uploaded file's name and base64 content, as object[]).</summary>
            public object ConvertToken(JToken token)
            {
                return token is JValue value ? value.Value : token is JArray array ? array.Select(item => ConvertToken(item)).ToArray() : token.ToObject<object>();
            }

            /// <summary>Whether the licence data of an extension could be made.</summary>
            public bool ConvertToken((string Name, LicenseCodeData? Data, string DisplayName) extension)
            {
                return extension.Data.HasValue;
            }

            public (string, LicenseCodeData, string) ToExtensionTuple((string Name, LicenseCodeData? Data, string DisplayName) extension)
            {
                return (extension.Name, extension.Data!.Value, extension.DisplayName);
            }

            // The request code works synchronously on the node session between BeginCallContext and EndCallContext, and
            // awaits other work only outside of them. The node session itself releases the lock while it awaits
            // (NodeLockSession.ExecuteAsync), so the bracket needs no further action.
            public void BeginCallContext()
            {
            }

            public void EndCallContext()
            {
            }

            /// <summary>Closes all configuration sessions (before a backup is restored).</summary>
            public void CloseAllSessions()
            {
                StopAll();
            }
        }

        /// <summary>The state of a context menu action run by a request.</summary>
        private sealed class ConfigurationSyncContext
        {
            public TreeNode targetNode;

            public Guid actionGuid;

            public CodabixContextMenuAction matchedAction;

            public Task<CodabixContextMenuResult> actionTask;

            public CodabixContextMenuResult actionResult;

            public bool MatchesAction(CodabixContextMenuAction action)
            {
                return action.Guid == this.actionGuid;
            }

            /// <summary>Starts the action.</summary>
            public void MatchesAction()
            {
                this.actionTask = this.matchedAction.HandleActionAsync(this.targetNode);
            }

            public async Task ExecuteAction()
            {
                this.actionResult = await this.actionTask;
            }
        }

        /// <summary>Completes when the values of the nodes were read.</summary>
        private sealed class CompletionHolder
        {
            public TaskCompletionSource completion;

            public void OnValuesRead(IReadOnlyList<CodabixNodeValue> values)
            {
                this.completion.TrySetResult();
            }

            public Task WhenRead()
            {
                return this.completion.Task;
            }
        }

        /// <summary>Reads the settings of an uploaded backup.</summary>
        private sealed class PeekBinding
        {
            public ConfigurationHandler handler;

            public CodabixBackupPeek peek;

            public void PeekBackup()
            {
                FileStream stream = this.handler.backupUploadStream;
                stream.Seek(0L, SeekOrigin.Begin);
                this.peek = CodabixEngine.GetBackupProvider().PeekBackup(stream);
                stream.Seek(0L, SeekOrigin.End);
            }
        }

        /// <summary>The outcome of a scheduled backup restore.</summary>
        private sealed class KeyHolder
        {
            public Guid key;

            public void OnRestoreCompleted(Exception exception)
            {
                lock (SyncLock)
                {
                    isInitialized = false;
                    lastError = exception is null ? null : (this.key, exception);
                }

                if (exception is not null)
                {
                    CodabixRuntimeLog.LogError($"Restoring the backup failed: {exception.Message}");
                }
            }
        }

        /// <summary>The temporary file of an uploaded backup.</summary>
        private sealed class NameHolder
        {
            public string name;

            public FileStream CreateFile()
            {
                return new FileStream(this.name, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose);
            }
        }

        /// <summary>The extensions of the licence for the licence report.</summary>
        private sealed class EntityProperties
        {
            /// <summary>The "extensions" option of the licence: the extension names with their options.</summary>
            public IReadOnlyDictionary<string, object> Options;

            /// <summary>The plugin service (the plugins whose licences the extensions are).</summary>
            public HistoryServiceCatalog Provider;

            public (string Name, LicenseCodeData? Data, string DisplayName) ToExtensionEntry(KeyValuePair<string, object> extension)
            {
                return (extension.Key, CodabixEngine.GetLicense().GetPluginLicenseCodeData(extension.Key, null), null);
            }

            /// <summary>Whether an option of the product model is an extension the licence grants (and not listed yet).</summary>
            public bool IsKeyEntry(KeyValuePair<string, string> option)
            {
                return !this.Options.ContainsKey(option.Key)
                    && CodabixEngine.GetLicense().GetPluginLicenseCodeData(option.Key, null).HasValue;
            }

            public (string, LicenseCodeData, string) ToKeyEntry(KeyValuePair<string, string> option)
            {
                return (option.Key, CodabixEngine.GetLicense().GetPluginLicenseCodeData(option.Key, null)!.Value, option.Value);
            }
        }
    }
}

/// <summary>The context menu actions of a node: its own and the inherited ones of its ancestors.</summary>
internal static class NodeQueryHelpers
{
    public static IEnumerable<CodabixContextMenuAction> GetContextMenuActions(NodeService nodeService, TreeNode node)
    {
        var nodes = new List<(ICodabixNode Node, Func<CodabixContextMenuAction, bool> InheritanceFilter)>
        {
            (node, static _ => true),
        };

        var inheritedKind = GetInheritanceKind(((ICodabixNode)node).Type);
        for (ICodabixNode ancestor = ((ICodabixNode)node).Parent; ancestor != null; ancestor = ancestor.Parent)
        {
            nodes.Add((ancestor, action => action.Filter.HasValue && (action.Filter.Value & inheritedKind) != 0));
        }

        return Codabix.NodeConfiguration.CodabixNodeConfigurationExtensions.GetContextMenuActions(nodeService, nodes);
    }

    private static CodabixContextMenuActionInheritanceFilter GetInheritanceKind(CodabixNodeType type)
    {
        return type switch
        {
            CodabixNodeType.Folder => CodabixContextMenuActionInheritanceFilter.FolderNodes,
            CodabixNodeType.Directory => CodabixContextMenuActionInheritanceFilter.DirectoryNodes,
            CodabixNodeType.Method => CodabixContextMenuActionInheritanceFilter.MethodNodes,
            CodabixNodeType.File => CodabixContextMenuActionInheritanceFilter.FileNodes,
            _ => CodabixContextMenuActionInheritanceFilter.ValueNodes,
        };
    }
}
