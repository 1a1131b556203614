/*
 * Manages a web service client channel: it starts and stops the channel's worker around one
 * license volume unit, and builds the channel's method node tree from a WSDL document. Browse
 * copies the settings under a read lock and downloads the WSDL. It collects each operation's input
 * and output parameters and its SOAP action. Then, under a write lock and a single transaction, it
 * rebuilds the children of the methods node and reconciles each method's parameter folders. Browse
 * throws unless a worker exists, so it only works after StartCore and before StopCore. The
 * constructor ties a context menu action to the methods node's binding.
 */
using Codabix.Configuration;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lorvirix.Web;
using static Lorvirix.Web.WsdlDocument;

namespace Codabix.WebServiceClientDevicePlugin
{
    /// <summary>
    /// Represents a web service client channel.
    /// </summary>
    internal sealed partial class WebServiceChannel : CodabixDeviceChannel
    {
        /// <summary>
        /// Set by StartCore and cleared by StopCore; volatile because Browse reads it from another
        /// call path. Browse copies it to a local once, so clearing it in the middle of a browse
        /// does not affect that call.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile WebServiceChannelWorker worker;
        /// <summary>
        /// NodeService, Node and CreateMethodNodesAction are filled in when the methods node is
        /// bound. They are kept so that the same action instance can be unregistered on unbind.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixNodeService NodeService;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixNode Node;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CreateMethodNodesAction CreateMethodNodesAction;
        /// <summary>
        /// Kept from StartCore so that StopCore releases through the same manager.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Codabix.Plugin.ICodabixPluginLicenseVolumeResourceManager LicenseVolumeResourceManager;
        /// <summary>
        /// True only when StartCore actually obtained a volume unit; StopCore releases a unit only
        /// then, so acquires and releases stay balanced.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool AcquiredLicenseVolume;

        /// <summary>
        /// Registers the context menu action whenever the methods node is bound and unregisters it
        /// on unbind. The null-conditional on unbind covers an unbind without a prior bind, where
        /// Node is still null.
        /// </summary>
        public WebServiceChannel()
        {
            //The context menu of the channel's methods creates a method node:
            Methods.Binding.Bound += (sender, e) =>
            {
                NodeService = Methods.Binding.Service.NodeService;
                Node = Methods.Binding.Node;
                // The action receives the settings as they are when the binding happens.
                CreateMethodNodesAction = new CreateMethodNodesAction(NodeService, (WebServiceChannelSettings)Settings, Node);
                Node.RegisterContextMenuAction(NodeService, CreateMethodNodesAction);
            };
            Methods.Binding.Unbound += (sender, e) => Node?.UnregisterContextMenuAction(NodeService, CreateMethodNodesAction);
        }

        //Override members:
        [CodabixEntityType(typeof(WebServiceChannelSettings))]
        public override CodabixModuleChannelSettings Settings => base.Settings;

        //Child nodes:
        [CodabixEntity]
        public MethodCollection Methods => GetValue<MethodCollection>(WebServiceClientDevicePlugin.HierarchyIdentifiers.ChannelMethods, null);

        //Properties:
        public WebServiceChannelWorker Worker => this.worker;

        //Methods:
        [CodabixEntity(DisplayName = "Browse Methods")]
        public async Task Browse()
        {
                // Takes a single snapshot of the volatile field, so a concurrent StopCore that
                // nulls it cannot cause a null dereference later in this method.
                var currentWorker = this.worker;
                if (currentWorker == null) { throw new InvalidOperationException(Constants.HI3); }

                // The read lock guards only the settings read. All values are copied into locals
                // so that the slow WSDL download below runs without holding the lock.
                var lockObj = await currentWorker.GetEntityService().LockReadAsync();
                WebServiceChannelSettings settings;
                string address, wsdlAddress, authorization;
                bool isSoap12, ignoreSslErrors;

                try { settings = (WebServiceChannelSettings)Settings; settings.Load(); address = settings.Address; wsdlAddress = settings.WsdlAddress; isSoap12 = settings.SoapVersion == ChannelSoapVersion.Soap12; authorization = settings.HttpAuthorization; ignoreSslErrors = settings.IgnoreSslErrors; } finally { if (lockObj != null) lockObj.Dispose(); }

                // Null and empty are treated alike; the settings getters return null when nothing
                // is stored.
                if (String.IsNullOrEmpty(wsdlAddress))
                {
                    if (String.IsNullOrEmpty(address)) { throw new InvalidOperationException(Constants.HI6); }
                    // Falls back to the service address plus a fixed suffix. The method throws if
                    // both addresses are empty.
                    wsdlAddress = address + Constants.HI7;
                }

                //Access security:
                CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();

                //Get WSDL:
                var wsdl = await WsdlClient.GetWsdlAsync(ignoreSslErrors ? WebServiceChannelWorker.IgnoreSslClient : WebServiceChannelWorker.DefaultClient, wsdlAddress, authorization, default);

                //Interpret WSDL:
                var methods = new List<(string MethodName, string SoapAction, List<(string ParameterName, CodabixType ParameterType, bool IsOutput)> Parameters)>();
                
                // Passed to GetValueType together with the WSDL by reference, so the type lookup
                // can both record names and replace the document.
                var missingCompexTypeNames = new List<XName>();
                
                foreach (var portType in wsdl.PortTypes())
                {
                    foreach (var operation in portType.Operations)
                    {
                        // Operations without a definition are skipped entirely and produce no
                        // method node.
                        if (!operation.HasDefinition) { continue; }

                        var methodParameters = new List<(string ParameterName, CodabixType ParameterType, bool IsOutput)>();

                        //Read parameters:
                        for (var i = 0; i < 2; i++)
                        {
                            var isOutput = i > 0;
                            // Pass 0 reads the input message and pass 1 reads the output message;
                            // isOutput marks which parameter list each element goes to.
                            var message = (i == 0 ? operation.InputMessage : operation.OutputMessage);

                            // A missing or undefined message, or one without parts, simply adds no
                            // parameters.
                            if ((message?.HasDefinition ?? false) && (message.Parts != null))
                            {
                                foreach (var part in message.Parts)
                                {
                                    if (!part.HasDefinition) { continue; }

                                    var complexType = part.Part?.Type;

                                    if (complexType != null)
                                    {
                                        foreach (var complexTypeElement in complexType.Elements)
                                        {
                                            var elementType = complexTypeElement.Type;

                                            // Elements lacking a name or a type are dropped rather
                                            // than failing the browse.
                                            if ((complexTypeElement.Name != null) && (elementType != null))
                                            {
                                                //Get type code and type type:
                                                var (typeCode, typeIsArray) = GetValueType(elementType, missingCompexTypeNames, ref wsdl);

                                                //Add parameter:
                                                methodParameters.Add((complexTypeElement.Name, CodabixType.GetType(typeCode, typeIsArray), isOutput));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //Find SOAP action:
                        var soapBindings = wsdl.Bindings();

                        // Candidate 1 is the last matching binding operation in the configured
                        // SOAP version's namespace. Candidate 2 is the last matching one in any
                        // namespace.
                        WsdlSoapOperation bindingOperationSoapOperation1 = null, bindingOperationSoapOperation2 = null;

                        foreach (var binding in soapBindings)
                        {
                            foreach (var bindingOperation in binding.Operations)
                            {
                                // Binding operations are matched to the port type operation by
                                // local name only, across every binding.
                                if (bindingOperation.Name?.LocalName == operation.Name.LocalName)
                                {
                                    var bindingOperationSoapOperation = bindingOperation.SoapOperation.FirstOrDefault();
                                    if (bindingOperationSoapOperation != null)
                                    {
                                        bindingOperationSoapOperation2 = bindingOperationSoapOperation;
                                        var soapNamespace = (isSoap12 ? Soap12Namespace : SoapNamespace);
                                        if (bindingOperationSoapOperation.Namespace == soapNamespace) { bindingOperationSoapOperation1 = bindingOperationSoapOperation; }
                                    }
                                }
                            }
                        }

                        // If no binding uses the configured SOAP version, the action from another
                        // binding is used. If nothing matched at all, soapAction stays null and is
                        // omitted from the node's JSON.
                        if (bindingOperationSoapOperation1 == null) { bindingOperationSoapOperation1 = bindingOperationSoapOperation2; }

                        var soapAction = bindingOperationSoapOperation1?.SoapAction;

                        //Add method:
                        methods.Add((operation.Name.LocalName, soapAction, methodParameters));
                    }
                }

                
                //Add methods to channel:
                using (var lockTrans = (await currentWorker.GetEntityService().LockWriteAsync()))
                {
                        //Begin transaction:
                        using (var transaction = lockTrans.BeginTransaction())
                        {

                            //Delete children of channel (except methods node):
                            var removedMethodsNodes = new List<(ICodabixNode Node, string Path)>();
                            // Removed method nodes are collected with their paths so that a method
                            // of the same name can reuse its old node and keep that node's
                            // identity.
                            DeleteChildNodes(Methods.Binding.Node, ref removedMethodsNodes);

                            //Add methods to channel:
                            foreach (var method in methods)
                            {
                                //Add method (node):
                                var jsonObj = new JObject() { { "name", method.MethodName } };
                                // The method node's Path holds compact JSON, for example
                                // {"name":"Add","SoapAction":"urn:Add"}, or only the name when
                                // there is no action.
                                if (!String.IsNullOrEmpty(method.SoapAction)) { jsonObj["SoapAction"] = method.SoapAction; }

                                // Only the first removed node whose recorded path equals the
                                // method name is reused.
                                var reusedRemovedMethodNodeIndex = removedMethodsNodes.FindIndex(x => x.Path == method.MethodName);
                                ICodabixNode methodNode;

                                if (reusedRemovedMethodNodeIndex >= 0)
                                {
                                    methodNode = removedMethodsNodes[reusedRemovedMethodNodeIndex].Node;
                                    var methodNodeStructure = new CodabixNodeStructure() { Path = jsonObj.ToString(Newtonsoft.Json.Formatting.None) };
                                    // Only Path is rewritten; the reused node keeps its other
                                    // properties and its children, which are reconciled below.
                                    lockTrans.UpdateNode(methodNode.Identifier, methodNodeStructure);
                                }
                                else
                                {
                                    var methodNodeStructure = new CodabixNodeStructure() { Name = method.MethodName, ParentIdentifier = Methods.Binding.Node.Identifier, Type = CodabixNodeType.Method, Path = jsonObj.ToString(Newtonsoft.Json.Formatting.None) };
                                    // The node is prepared as a new node that takes its identity
                                    // from the parent before it is created.
                                    currentWorker.GetEntityService().NodeService.PrepareNode(methodNodeStructure, CodabixPrepareNodeOptions.PrepareNewNode | CodabixPrepareNodeOptions.UseParentIdentity);
                                    methodNode = lockTrans.CreateNode(methodNodeStructure);
                                }

                                // The parameter folders are looked up case-insensitively among
                                // direct children only, and created if absent. A reused node
                                // therefore keeps its existing folders.
                                var parametersNode = methodNode.FindNode(Constants.HI4, CodabixFindNodeOptions.IgnoreCase | CodabixFindNodeOptions.NotRecursive) ?? lockTrans.CreateNode(new CodabixNodeStructure() { Name = Constants.HI4, ParentIdentifier = methodNode.Identifier, Type = CodabixNodeType.Folder });
                                var outputParametersNode = methodNode.FindNode(Constants.HI5, CodabixFindNodeOptions.IgnoreCase | CodabixFindNodeOptions.NotRecursive) ?? lockTrans.CreateNode(new CodabixNodeStructure() { Name = Constants.HI5, ParentIdentifier = methodNode.Identifier, Type = CodabixNodeType.Folder });

                                // The input and output parameters keep their WSDL order; input
                                // order matters below because nodes are paired by position.
                                var parameters = method.Parameters.Where(x => !x.IsOutput).ToArray();
                                var outputParameters = method.Parameters.Where(x => x.IsOutput).ToArray();

                                {
                                    //Add parameters (child nodes):
                                    int i1 = 0, i2 = 0;
                                    // Existing input parameter nodes are paired by index with the
                                    // new parameters. A paired node is renamed and retyped, a
                                    // missing node is created, and a surplus node is deleted. The
                                    // loop ends once both sequences are used up.
                                    while ((i1 < parametersNode.Children.Count) || (i2 < parameters.Length))
                                    {
                                        var parameterNode = (i1 < parametersNode.Children.Count ? parametersNode.Children[i1++] : null);
                                        var parameter = (i2 < parameters.Length ? parameters[i2++] : (null as (string ParameterName, CodabixType ParameterType, bool IsOutput)?));

                                        if ((parameterNode != null) && (parameter != null))
                                        {
                                            lockTrans.UpdateNode(parameterNode.Identifier, new CodabixNodeStructure() { Name = parameter.Value.ParameterName, ValueType = parameter.Value.ParameterType });
                                        }
                                        else if ((parameterNode == null) && (parameter != null))
                                        {
                                            parameterNode = lockTrans.CreateNode(new CodabixNodeStructure() { Name = parameter.Value.ParameterName, ParentIdentifier = parametersNode.Identifier, Type = CodabixNodeType.Value, ValueType = parameter.Value.ParameterType });
                                            // The created node is added to Children, raising its
                                            // count. Advancing i1 steps past it, so the loop does
                                            // not pick it up as an existing node.
                                            i1++;
                                        }
                                        else if ((parameterNode != null) && (parameter == null))
                                        {
                                            lockTrans.DeleteNode(parameterNode.Identifier);
                                            // The deleted node leaves Children, so the next node
                                            // moves into the same index. With 3 nodes and 1
                                            // parameter, node 0 is updated, node 1 is deleted (i1
                                            // goes 2 to 1), and the former node 2, now at index 1,
                                            // is deleted next.
                                            i1--;
                                        }
                                    }
                                }

                                //Update output parameters (child nodes):
                                foreach (var outputParameter in outputParameters)
                                {
                                    // Output parameters are matched by name, ignoring case, not by
                                    // position. Output nodes that no longer appear in the WSDL are
                                    // left in place.
                                    var outputParameterNode = outputParametersNode.FindNode(outputParameter.ParameterName, CodabixFindNodeOptions.IgnoreCase | CodabixFindNodeOptions.NotRecursive);
                                    if (outputParameterNode == null)
                                    {
                                        lockTrans.CreateNode(new CodabixNodeStructure() { Name = outputParameter.ParameterName, ParentIdentifier = outputParametersNode.Identifier, Type = CodabixNodeType.Value, ValueType = outputParameter.ParameterType });
                                    }
                                    else
                                    {
                                        lockTrans.UpdateNode(outputParameterNode.Identifier, new CodabixNodeStructure() { Name = outputParameter.ParameterName, ValueType = outputParameter.ParameterType });
                                    }
                                }
                            }

                            //Commit transaction:
                            transaction.Commit();
                        }
                }
        }

        protected override bool StartCore()
        {
            if (!base.StartCore()) { return false; }
            // Without a service binding the channel does not start, and no worker or license
            // volume is taken.
            if (Binding.Service == null) { return false; }

            Status.Update(0, Constants.HI2);

            //Acquire license volume:
            LicenseVolumeResourceManager = Plugin.Instance.GetLicenseVolumeResourceManager();
            // Asks for one volume unit. Any amount above zero counts as acquired.
            var (acquiredVolume, volumeLimit) = LicenseVolumeResourceManager.TryAcquireVolumeResource(1L);
            AcquiredLicenseVolume = acquiredVolume > 0L;

            //Start worker:
            worker = new WebServiceChannelWorker(this, AcquiredLicenseVolume ? (long?)null : volumeLimit);
            worker.Start();
            return true;
        }

        protected override bool StopCore()
        {
            //Stop worker:
            worker.Stop();
            // Nulling the field makes any later Browse call throw until the channel starts again.
            worker = null;

            //Release license volume:
            if (AcquiredLicenseVolume) { LicenseVolumeResourceManager.ReleaseVolumeResource(1L); }

            Status.Update(100, Constants.HI16);
            return base.StopCore();
        }
    }
}
