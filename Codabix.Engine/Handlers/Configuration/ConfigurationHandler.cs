using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Codabix.Common;
using Codabix.Engine;
using Codabix.Engine.Backup;
using Codabix.Engine.HttpHandler;
using Codabix.Handlers.Configuration.DbConfig;
using Codabix.Handlers.Configuration.DbConfig.Customer;
using Codabix.NodeConfiguration;
using Codabix.NodeConfiguration.AttachedNodeConfiguration;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.Security;
using Codabix.Threading;
using Newtonsoft.Json.Linq;
using Lorvirix;

namespace Codabix.Handlers.Configuration
{
    public partial class ConfigurationHandler
    {
        public const string UrlPath = "/ConfigurationHandler";



        static ChangeRegistry changeRegistry;
        static bool isStopping;
        static bool isInitialized;
        static (Guid, Exception)? lastError;
        readonly (bool, string, int) endpoint;
        AsyncBufferedWriter messageChannel;
        bool isUploadingBackup;
        (byte[], byte[])? cachedKeys;
        readonly Dictionary<long, QueuedDispatcher> pendingRequests = new Dictionary<long, QueuedDispatcher>();
        long lastSequence;
        readonly Dictionary<Guid, CodabixContextMenuWizardResult> wizardResults = new Dictionary<Guid, CodabixContextMenuWizardResult>();

        Task runningTask;
        SemaphoreSlim workerSignal;

        FileStream backupUploadStream;

        CodabixBackupPeek backupPeek;

        internal ConfigurationHandler((bool https, string host, int port) endpoint)
        {
            this.endpoint = endpoint;

            this.nodeManager = CodabixEngine.GetServiceHost().GetServices<ICodabixNodeService>().OfType<NodeService>().First();
        }

        readonly static string BuildId = new Lorvirix.Reflection.AssemblyInfo(typeof(ConfigurationHandler).Assembly).BuildId;


        static readonly object SyncLock = new object();

        static readonly HashSet<ConfigurationHandler> Instances = new HashSet<ConfigurationHandler>();

        internal NodeService GetNodeService()
        {
            return this.nodeManager;
        }

        internal static void Initialize()
        {
            lock (SyncLock)
            {
                isStopping = false;
                isInitialized = false;
            }

            changeRegistry = new ChangeRegistry();
            changeRegistry.Start();
        }

        internal static void StopAll()
        {
            lock (SyncLock)
            {
                isStopping = true;
                foreach (var iterKonfigurationHandler in Instances)
                {
                    iterKonfigurationHandler.messageChannel.Write(default(Memory<byte>?), false);
                }
            }
        }

        internal static void ReleaseSession()
        {
            changeRegistry?.Stop();
            changeRegistry = null;
        }

        private static ConfigurationHandler CreateFromContext(ICodabixEngineHttpContext context)
        {
            return new ConfigurationHandler((context.Request.IsHttps, context.Request.ServerHost, context.Request.ServerPort));
        }

        private static object ConvertValue(CodabixType valueType, string format, object nodeValue)
        {
            if (nodeValue == null)
            {
                return null;
            }

            if (valueType == CodabixTypes.Password)
            {
                nodeValue = CodabixPasswordSecurity.Instance.EncryptPassword(nodeValue.ToString(), true);
            }
            else if (valueType.TypeCode == CodabixTypeCode.Object)
            {
                var objectRaw = nodeValue.ToString();

                // Sub-Node objekte
                if (objectRaw.StartsWith('['))
                {
                    var objects = JLinq.ParseJArray(objectRaw).Select(node => CodabixObjectExtensions.FromJson((JObject)node, valueType));
                    nodeValue = objects;
                }
                else
                {
                    var @object = CodabixObjectExtensions.FromJson(JLinq.ParseJObject(objectRaw), valueType);
                    nodeValue = @object;
                }
            }
            else if (nodeValue is string s)
            {
                if (valueType.IsArray && s.StartsWith("[\"", StringComparison.Ordinal) && s.EndsWith("\"]", StringComparison.Ordinal))
                {
                    nodeValue = JLinq.ParseJArray(s).Select(t => (string)t).ToArray();
                }

                if (valueType.TypeCode == CodabixTypeCode.DateTime)
                {
                    if (nodeValue is string value)
                    {
                        if (!string.IsNullOrEmpty(format) &&
                            DateTime.TryParseExact(value, format, null, DateTimeStyles.AssumeLocal, out var d))
                        {
                            nodeValue = d;
                        }
                        else
                        {
                            nodeValue = DateTime.Parse(value, null, DateTimeStyles.AssumeLocal);
                        }
                    }
                    else
                    {
                        var strings = (string[])nodeValue;
                        var dateTimes = new DateTime[strings.Length];
                        for (int i = 0; i < dateTimes.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(format) &&
                                DateTime.TryParseExact(strings[i], format, null, DateTimeStyles.AssumeLocal, out var d))
                            {
                                dateTimes[i] = d;
                            }
                            else
                            {
                                dateTimes[i] = DateTime.Parse(strings[i], null, DateTimeStyles.AssumeLocal);
                            }
                        }

                        nodeValue = dateTimes;
                    }
                }
                else if (valueType.TypeCode == CodabixTypeCode.TimeSpan)
                {
                    if (nodeValue is string value)
                    {
                        if (!string.IsNullOrEmpty(format) &&
                            TimeSpan.TryParseExact(value, format, null, out var d))
                        {
                            nodeValue = d;
                        }
                        else
                        {
                            nodeValue = TimeSpan.Parse(value);
                        }
                    }
                    else
                    {
                        var strings = (string[])nodeValue;
                        var dateTimes = new TimeSpan[strings.Length];
                        for (int i = 0; i < dateTimes.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(format) &&
                                TimeSpan.TryParseExact(strings[i], format, null, out var d))
                            {
                                dateTimes[i] = d;
                            }
                            else
                            {
                                dateTimes[i] = TimeSpan.Parse(strings[i]);
                            }
                        }

                        nodeValue = dateTimes;
                    }
                }
            }

            return nodeValue;
        }

        private void StartWorker()
        {
            var gate = new ConnectionGate();
            gate.Owner = this;
            gate.Payload = null;
            gate.Prepare();

            Thread.MemoryBarrier();

            gate.Gate = this.workerSignal = new SemaphoreSlim(0);

            this.runningTask = CodabixTaskFactory.Start(() => gate.RunAsync());
        }

        private void SendMessage(long requestId, JObject message)
        {
            this.SaveJson(new JObject
            {
                ["Type"] = "AppendToMessageTable",
                ["ObjectId"] = requestId,
                ["Data"] = message
            });
        }

        private void SaveJson(JObject message)
        {
            var json = message.ToString(Newtonsoft.Json.Formatting.None);
            this.messageChannel.Write(json, false);
        }

#if false // second copy of RequestAsync (a decompiled state machine stub); the method is in Handlers/ConfigurationHandler.cs
        private Task<JObject> RequestAsync(long invokeId, JObject o, CancellationToken c)
        {
            var stateMachine = default(ApplyConfigurationStateMachine);
            stateMachine.Builder = AsyncTaskMethodBuilder<JObject>.Create();
            stateMachine.Owner = this;
            stateMachine.ExpectedLicenseId = invokeId;
            stateMachine.Result = o;
            stateMachine.Token = c;
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }
#endif

        private void MapContextMenuResult(CodabixContextMenuResult result, JObject json)
        {
            if (result == null)
            {
                throw new Exception("ContextMenuResult was null");
            }

            if (result is CodabixContextMenuVoidResult voidResult)
            {
                json["Type"] = "VoidResult";
                if (voidResult.RefreshTable == true)
                {
                    json["RefreshTable"] = true;
                }

                return;
            }

            if (result is CodabixContextMenuDownloadResult downloadResult)
            {
                json["Type"] = "DownloadResponse";
                if (downloadResult.MimeType != null)
                {
                    json["MimeType"] = downloadResult.MimeType;
                }

                if (downloadResult.FileName != null)
                {
                    json["FileName"] = downloadResult.FileName;
                }

                if (downloadResult.StringUtf8Content != null)
                {
                    json["StringUtf8Content"] = downloadResult.StringUtf8Content;
                }
                else
                {
                    json["Base64Content"] = Convert.ToBase64String(downloadResult.ByteContent);
                }

                return;
            }

            if (result is CodabixContextMenuWizardResult wizardResult)
            {
                var guid = Guid.NewGuid();
                this.wizardResults.Add(guid, wizardResult);
                json["Type"] = "WizardResponse";
                json["WizardId"] = guid.ToString(null, CultureInfo.InvariantCulture);
                json["WizardTitle"] = wizardResult.WizardTitle;
                var uiEntriesArray = new JArray();
                json["UIEntries"] = uiEntriesArray;

                foreach (var iterUIEntry in wizardResult.UIEntries)
                {
                    var element = new JObject();
                    var o3 = new JObject(new JProperty("Title", iterUIEntry.Title), new JProperty("Element", element));
                    if (iterUIEntry.TitleIsHtml == true)
                    {
                        o3["TitleIsHtml"] = true;
                    }

                    uiEntriesArray.Add(o3);

                    string type;

                    switch (iterUIEntry.Control)
                    {
                        case CodabixContextMenuWizardUILabelControl:
                            {
                                type = "Label";
                            }
                            break;
                        case CodabixContextMenuWizardUITextboxControl:
                            {
                                type = "Textbox";
                            }
                            break;
                        case CodabixContextMenuWizardUICheckboxControl checkbox:
                            {
                                type = "Checkbox";
                                element["Checked"] = checkbox.Checked;
                            }
                            break;
                        case CodabixContextMenuWizardUIComboboxControl combobox:
                            {
                                type = "Combobox";
                                element["Placeholder"] = combobox.Placeholder;
                                element["Entries"] = new JArray(combobox.Entries.ToArray<object>());
                            }
                            break;
                        case CodabixContextMenuWizardUIFileUploadControl file:
                            {
                                type = "FileUpload";
                                if (file.AcceptFilter != null)
                                {
                                    element["AcceptFilter"] = file.AcceptFilter;
                                }
                            }
                            break;
                        default:
                            {
                                throw new InvalidOperationException();
                            }
                    }

                    element["Type"] = type;
                }
            }
            else
            {
                throw new Exception("Unknown ContextMenu response: " + (result?.GetType().ToString() ?? "<null>"));
            }
        }

#if false // second copy of LoadConfigurationAsync (a decompiled state machine stub); the method is in CodabixIDE/Handlers/Configuration/ConfigurationHandler.cs
        private static Task LoadConfigurationAsync(ICodabixNodeSession _connection, Action action, Action pending, TreeNode databaseCompletionToken)
        {
            var stateMachine = default(LoadConfigurationAsyncMachine);
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.Source = _connection;
            stateMachine.OnFinally = action;
            stateMachine.OnStart = pending;
            stateMachine.Node = databaseCompletionToken;
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }
#endif

        private static void BuildVirtualProperties(Node node, CodabixAttachedNodeConfiguration configuration, ICodabixNode baseNode)
        {
            List<NamedValueKey> properties = new List<NamedValueKey>();

            foreach (var iterConfigEntry in configuration.Entries)
            {
                List<BoundParameter> options = null;
                var isPassword = false;

                Type type;
                FieldKind codabixType;
                string defaultValue;

                switch (iterConfigEntry.ConfigurationType)
                {
                    case CodabixNodeConfigurationType.String:
                        {
                            type = typeof(string);
                            codabixType = FieldKind.String;
                            defaultValue = $"-";
                        }
                        break;
                    case CodabixNodeConfigurationType.Password:
                        {
                            type = typeof(string);
                            codabixType = FieldKind.Password;
                            defaultValue = $"-";
                            isPassword = true;
                        }
                        break;
                    case CodabixNodeConfigurationType.Number:
                        {
                            type = typeof(double);
                            codabixType = FieldKind.String;
                            defaultValue = $"-";
                        }
                        break;
                    case CodabixNodeConfigurationType.Enum:
                        {
                            type = typeof(string);
                            codabixType = FieldKind.Enum;
                            defaultValue = $"-";
                            options = new List<BoundParameter>();
                            foreach (var iterConfigValue in iterConfigEntry.EnumValues)
                            {
                                options.Add(new BoundParameter(iterConfigValue.Value, iterConfigValue.DisplayName));
                            }
                        }
                        break;
                    case CodabixNodeConfigurationType.Boolean:
                        {
                            type = typeof(bool);
                            codabixType = FieldKind.Enum;
                            defaultValue = $"-";
                            options = new List<BoundParameter>
                            {
                                new BoundParameter(false, "Disabled"),
                                new BoundParameter(true, "Enabled")
                            };
                        }
                        break;
                    default:
                        continue;
                }
                var displayName = iterConfigEntry.DisplayName;

                NamedValueKey virtualDomainProperty = new NamedValueKey(displayName, type, new MetadataAttribute
                {
                    Description = iterConfigEntry.DisplayName,
                    DefaultValue = defaultValue,
                    ConfigurationGroup = iterConfigEntry.DisplayName,
                    Filter = new[] { "NewValue" },
                    Required = true,
                    ValueFlags = codabixType,
                    OptionsFunc = options == null ? null : new ConnectionQueryWrapper((connection, filter, rowId) => Task.FromResult<IList<BoundParameter>>(options)),
                });
                if (!isPassword)
                {
                    if (baseNode == null)
                    {
                        virtualDomainProperty.Invoke(null, iterConfigEntry.DefaultValue);
                    }
                    else
                    {
                        var value = baseNode.FindNode(iterConfigEntry.NodePath)?.Value?.Value;
                        virtualDomainProperty.Invoke(null, value);
                    }
                }

                properties.Add(virtualDomainProperty);
            }

            node.VirtualProperties = properties;

            node.HiddenNativeProperties = new[]
            {
                CodabixDbConfigurationNodeColumn.Path,
                CodabixDbConfigurationNodeColumn.ValueType,
                CodabixDbConfigurationNodeColumn.HistoryOptions,
                CodabixDbConfigurationNodeColumn.HistoryInterval
            };

            foreach (var iterHiddenProperty in node.HiddenNativeProperties)
            {
                node.GetFieldsToIgnoreUpdate().Add(iterHiddenProperty);
            }
        }

        private static void WriteNodeValues(ICodabixNodeSession session, Node node, CodabixAttachedNodeConfiguration configuration, ICodabixNode baseNode)
        {
            using var transaction = session.BeginTransaction();

            foreach (var iterConfigEntry in configuration.Entries)
            {
                var virtualDomainProperty = node.VirtualProperties.FirstOrDefault(p => p.Name == iterConfigEntry.DisplayName);

                if (virtualDomainProperty == null)
                {
                    continue;
                }

                var node2 = baseNode.FindNode(iterConfigEntry.NodePath);

                if (node2 == null)
                {
                    continue;
                }

                try
                {
                    var value = virtualDomainProperty.Invoke(node);

                    if (!(iterConfigEntry.ConfigurationType == CodabixNodeConfigurationType.Password && value as string == string.Empty))
                    {
                        if (node2.ValueType == CodabixTypes.Password)
                        {
                            value = CodabixPasswordSecurity.Instance.EncryptPassword(value.ToString(), true);
                        }

                        session.WriteNodeValuesScheduled(new[] { new CodabixWriteNodeValueTuple(node2, new CodabixNodeValue(value), null, default, default) });
                    }
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    CodabixRuntimeLog.LogWarning($"Exception ConfigPropsToNodes: {ex.Message}");
                }
            }

            transaction.Commit();
        }

        private static List<KeyValuePair<string, object>> BuildScriptParameters(bool isInsert, DbCommand command, BasicConfigObject basicConfigMessageTemplate, string sender)
        {
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>();

            if (basicConfigMessageTemplate is Script script)
            {
                if (isInsert || script.scriptObject?.TryGetValue(Script.scriptObjectCompiledScriptKey, out _) == true)
                {
                    var seqVal = command.GetNextSequenceValue("ScriptRevision", 1);
                    keyValuePairs.Add(new KeyValuePair<string, object>("uRevision", seqVal));
                }

                if (script.scriptObject != null)
                {
                    var jsCode = (string)script.scriptObject[Script.scriptObjectSourceKey];

                    if (jsCode.Length > ICodabixScriptService.MaxScriptContentLength)
                    {
                        throw new ArgumentException($"Js Code is limited to 1000000");
                    }

                    keyValuePairs.Add(new KeyValuePair<string, object>("uSourceScript", jsCode));

                    if (script.scriptObject.TryGetValue(Script.scriptObjectCompiledScriptKey, out var compiledScriptToken))
                    {
                        var compiledScript = (string)compiledScriptToken;
                        var compiledScriptDeclaration = (string)script.scriptObject[Script.scriptObjectCompiledScriptDeclarationKey];
                        var compiledScriptSourceMap = (string)script.scriptObject[Script.scriptObjectCompiledScriptSourceMapKey];
                        if (compiledScript.Length > ICodabixScriptService.MaxScriptContentLength || compiledScriptDeclaration.Length > ICodabixScriptService.MaxScriptContentLength || compiledScriptSourceMap.Length > ICodabixScriptService.MaxScriptContentLength)
                        {
                            throw new ArgumentException($"Js Code is limited to 1000000");
                        }

                        keyValuePairs.Add(new KeyValuePair<string, object>("uCompiledSourceScript", jsCode));
                        keyValuePairs.Add(new KeyValuePair<string, object>("uCompiledScript", compiledScript));
                        keyValuePairs.Add(new KeyValuePair<string, object>("uCompiledScriptDeclaration", compiledScriptDeclaration));
                        keyValuePairs.Add(new KeyValuePair<string, object>("uCompiledScriptSourceMap", compiledScriptSourceMap));
                    }
                }
            }
            return keyValuePairs;
        }

    }
}
