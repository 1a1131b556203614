// Stand-in for the maker's OPC UA SDK (Opc.UaFx), which no package registry serves: the server and its node managers
// over an address space held in memory. A started server is known in its process by its port, where the stand-in's
// client (Opc.UaFx.Client.OpcClient) finds it; nothing listens on the network and no OPC UA protocol is spoken.
// The engine pins the server type (CodabixEngine.OpcServerPin).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Opc.UaFx
{
    public class OpcException : Exception
    {
        public OpcException(OpcStatusCode code, string message)
            : base(message) => this.Code = code;

        public OpcStatusCode Code { get; }
    }

    public sealed class OpcNodeReferenceCollection
    {
        internal readonly List<(IOpcNode Node, OpcNodeId Target)> References = new List<(IOpcNode, OpcNodeId)>();

        public void Add(IOpcNode node, OpcNodeId target) => this.References.Add((node, target));
    }
}

namespace Opc.UaFx.Server
{
    public abstract class OpcNodeManager
    {
        private readonly Dictionary<OpcNodeId, OpcNode> nodes = new Dictionary<OpcNodeId, OpcNode>();
        private readonly List<OpcNode> rootNodes = new List<OpcNode>();
        private OpcServer? server;

        protected OpcNodeManager(string namespaceUri, string[] additionalNamespaceUris)
        {
            this.NamespaceUri = namespaceUri;
        }

        public string NamespaceUri { get; }

        public OpcNodeIdFactory NodeIdFactory { get; protected set; } = new OpcNominalNodeIdFactory();

        public int DefaultNamespaceIndex { get; private set; }

        public object SyncRoot { get; } = new object();

        public IReadOnlyDictionary<OpcNodeId, OpcNode> Nodes => this.nodes;

        // Adds a node created after the start (its parent given to its constructor, or none for a node below the Objects folder).
        public void AddNode(OpcNode node)
        {
            lock (this.SyncRoot)
            {
                if (node.Parent == null && this.server != null)
                {
                    this.server.ObjectsFolder.AddChild(node);
                    this.rootNodes.Add(node);
                }

                foreach (var item in node.DescendantsAndSelf())
                {
                    item.Id = this.NodeIdFactory.Create(item, this.DefaultNamespaceIndex);
                    this.nodes[item.Id] = item;
                }
            }
        }

        public void RemoveNode(OpcNode node)
        {
            lock (this.SyncRoot)
            {
                node.Parent?.RemoveChild(node);
                this.rootNodes.Remove(node);

                foreach (var item in node.DescendantsAndSelf())
                    this.nodes.Remove(item.Id);
            }
        }

        protected virtual IEnumerable<IOpcNode> CreateNodes(OpcNodeReferenceCollection inverseReferences) => Array.Empty<IOpcNode>();

        protected internal virtual bool IsNodeAccessible(OpcContext context, OpcNodeId nodeId, IOpcNodeInfo item) => true;

        protected internal virtual void OnBeforeRead(OpcNodeAccessEventArgs e)
        {
        }

        protected internal virtual void Read(OpcContext context, OpcNodeAccessTokenCollection tokens)
        {
            foreach (var token in tokens)
            {
                if (token.Result != null)
                    continue;

                var node = (OpcNode)token.Node;
                token.Value = token.Attribute switch
                {
                    OpcAttribute.Value when node is OpcVariableNode variable => variable.ToOpcValue(),
                    OpcAttribute.DataType when node is OpcVariableNode variable => new OpcValue(variable.DataType?.Name),
                    OpcAttribute.NodeId => new OpcValue(node.Id),
                    OpcAttribute.NodeClass => new OpcValue(node.Category),
                    OpcAttribute.BrowseName => new OpcValue(node.Name.Value),
                    OpcAttribute.DisplayName => new OpcValue((node.DisplayName ?? node.Name.Value).ToString()),
                    OpcAttribute.Description => new OpcValue(node.Description?.ToString()),
                    _ => null,
                };

                token.Result = new OpcResult(token.Value == null ? OpcStatusCode.BadAttributeIdInvalid : OpcStatusCode.Good);
            }
        }

        protected internal virtual void Write(OpcContext context, OpcNodeAccessTokenCollection tokens)
        {
            foreach (var token in tokens)
            {
                if (token.Node is OpcVariableNode variable && token.Attribute == OpcAttribute.Value && variable.IsWritable)
                {
                    variable.ApplyChanges(token.Value?.Value, OpcStatusCode.Good, DateTime.UtcNow);
                    token.Result = new OpcResult(OpcStatusCode.Good);
                }
                else
                {
                    token.Result = new OpcResult(OpcStatusCode.BadNotWritable);
                }
            }
        }

        protected internal virtual void OnMonitoredItemCreated(OpcMonitoredItemEventArgs e)
        {
        }

        protected internal virtual void OnMonitoredItemDeleted(OpcMonitoredItemEventArgs e)
        {
        }

        protected internal virtual void OnMonitoredItemModified(OpcMonitoredItemEventArgs e)
        {
        }

        protected internal virtual IOpcNodeHistoryProvider? RetrieveNodeHistoryProvider(IOpcNode node) => null;

        internal void Start(OpcServer server, int namespaceIndex)
        {
            this.DefaultNamespaceIndex = namespaceIndex;
            var references = new OpcNodeReferenceCollection();
            var created = this.CreateNodes(references).Cast<OpcNode>().ToList();

            lock (this.SyncRoot)
            {
                this.server = server;
                foreach (var (node, target) in references.References)
                {
                    if (target == OpcObjectTypes.ObjectsFolder && node is OpcNode root && root.Parent == null)
                    {
                        server.ObjectsFolder.AddChild(root);
                        this.rootNodes.Add(root);
                    }
                }

                foreach (var node in created)
                    this.AddNode(node);
            }
        }

        internal void Stop()
        {
            lock (this.SyncRoot)
            {
                foreach (var root in this.rootNodes)
                    root.Parent?.RemoveChild(root);

                this.rootNodes.Clear();
                this.nodes.Clear();
                this.server = null;
            }
        }
    }

    public sealed class OpcSecurityPolicy
    {
        public OpcSecurityPolicy(string name, int level)
        {
            this.Name = name;
            this.Level = level;
        }

        public string Name { get; }

        public int Level { get; }
    }

    public sealed class OpcServerSecurity
    {
        public bool AutoAcceptUntrustedCertificates { get; set; }

        public List<OpcSecurityPolicy> EndpointPolicies { get; } = new List<OpcSecurityPolicy>();

        // Looks up the identity a user name logs in with (null: no such user).
        public Func<string, OpcServerIdentity?>? UserNameValidation { get; set; }
    }

    public sealed class OpcServerTransportQuotas
    {
        public int ChannelLifetime { get; set; }
        public int MaxArrayLength { get; set; }
        public int MaxBufferSize { get; set; }
        public int MaxByteStringLength { get; set; }
        public int MaxMessageSize { get; set; }
        public int MaxMessageQueueSize { get; set; }
        public int MaxNotificationsPerPublish { get; set; }
        public int MaxStringLength { get; set; }
        public int OperationTimeout { get; set; }
        public int SecurityTokenLifetime { get; set; }
    }

    /// <summary>
    /// Stand-in for the OPC UA server class of the SDK.
    /// </summary>
    public class OpcServer : IDisposable
    {
        private static readonly Dictionary<int, OpcServer> Running = new Dictionary<int, OpcServer>();
        private readonly OpcNodeManager[] nodeManagers;

        public OpcServer(string address, params OpcNodeManager[] nodeManagers)
        {
            this.Address = new Uri(address);
            this.nodeManagers = nodeManagers;
        }

        public Uri Address { get; }

        public string? ApplicationName { get; set; }

        public X509Certificate2? Certificate { get; set; }

        public OpcServerSecurity Security { get; } = new OpcServerSecurity();

        public OpcServerTransportQuotas Quotas { get; } = new OpcServerTransportQuotas();

        public int MinSessionTimeout { get; set; }

        public int MaxSessionTimeout { get; set; }

        public bool IsRunning { get; private set; }

        internal OpcFolderNode ObjectsFolder { get; } = CreateObjectsFolder();

        public void Start()
        {
            lock (Running)
            {
                if (this.IsRunning)
                    return;

                // a port holds one server, as a bound port does
                if (Running.ContainsKey(this.Address.Port))
                    throw new OpcException(OpcStatusCode.BadResourceUnavailable, $"The port {this.Address.Port} is already in use.");

                for (int index = 0; index < this.nodeManagers.Length; index++)
                    this.nodeManagers[index].Start(this, index + 2);

                Running[this.Address.Port] = this;
                this.IsRunning = true;
            }
        }

        public void Stop()
        {
            lock (Running)
            {
                if (!this.IsRunning)
                    return;

                Running.Remove(this.Address.Port);
                this.IsRunning = false;

                foreach (var manager in this.nodeManagers)
                    manager.Stop();
            }
        }

        public void Dispose() => this.Stop();

        // The running server of this process that serves the port of the address (null: none).
        internal static OpcServer? Find(Uri address)
        {
            lock (Running)
                return Running.TryGetValue(address.Port, out var server) ? server : null;
        }

        internal OpcContext CreateSessionContext(Opc.Ua.UserIdentityToken token)
        {
            if (token is Opc.Ua.UserNameIdentityToken userName)
            {
                var identity = this.Security.UserNameValidation?.Invoke(userName.UserName ?? "");
                if (identity == null || !identity.Verify(userName.Password))
                    throw new OpcException(OpcStatusCode.BadIdentityTokenRejected, "The user name or password is not valid.");
            }
            else if (token is not Opc.Ua.AnonymousIdentityToken)
            {
                throw new OpcException(OpcStatusCode.BadIdentityTokenRejected, "The identity token is not supported.");
            }

            return new OpcContext(this, new OpcIdentity(token));
        }

        internal (OpcNode? Node, OpcNodeManager? Manager) FindNode(OpcNodeId id)
        {
            if (id == OpcObjectTypes.ObjectsFolder)
                return (this.ObjectsFolder, null);

            foreach (var manager in this.nodeManagers)
            {
                lock (manager.SyncRoot)
                {
                    if (manager.Nodes.TryGetValue(id, out var node))
                        return (node, manager);
                }
            }

            return (null, null);
        }

        internal OpcNodeManager? ManagerOf(OpcNode node) => this.nodeManagers.FirstOrDefault(m => { lock (m.SyncRoot) return m.Nodes.TryGetValue(node.Id, out var n) && n == node; });

        private static OpcFolderNode CreateObjectsFolder()
        {
            var folder = new OpcFolderNode(new OpcName("Objects"));
            folder.Id = OpcObjectTypes.ObjectsFolder;
            return folder;
        }
    }
}
