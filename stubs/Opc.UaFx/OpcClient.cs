// Stand-in for the maker's OPC UA SDK (Opc.UaFx), which no package registry serves: the client. It works on the address
// space of the stand-in's server (Opc.UaFx.Server.OpcServer) started in the same process on the port of the server
// address, through the server's node managers (access checks, reads, writes, monitored items, history); without such a
// server it works on an address space of its own that holds only the Objects folder. It does not speak the OPC UA protocol.
using System;
using System.Collections.Generic;
using System.Linq;
using Opc.UaFx.Server;

namespace Opc.UaFx
{
    public sealed class OpcReadNode
    {
        public OpcReadNode(OpcNodeId nodeId, OpcAttribute attribute = OpcAttribute.Value)
        {
            this.NodeId = nodeId;
            this.Attribute = attribute;
        }

        public OpcNodeId NodeId { get; }

        public OpcAttribute Attribute { get; }
    }

    public sealed class OpcWriteNode
    {
        public OpcWriteNode(OpcNodeId nodeId, object? value)
        {
            this.NodeId = nodeId;
            this.Value = value;
        }

        public OpcNodeId NodeId { get; }

        public object? Value { get; }
    }

    public sealed class OpcNodeInfo : IOpcNodeInfo
    {
        internal OpcNodeInfo(OpcNode node)
        {
            this.Id = node.Id;
            this.Name = node.Name;
            this.DisplayName = (node.DisplayName ?? node.Name.Value).ToString()!;
            this.Category = node.Category;
            this.DataType = (node as OpcVariableNode)?.DataType;
        }

        public OpcNodeId Id { get; }

        public OpcName Name { get; }

        public string DisplayName { get; }

        public OpcNodeCategory Category { get; }

        public Type? DataType { get; }

        IOpcNodeInfo? IOpcNodeInfo.Parent => null;
    }
}

namespace Opc.UaFx.Client
{
    public enum OpcClientState
    {
        Disconnected,
        Connected,
    }

    public sealed class OpcClientIdentity
    {
        public OpcClientIdentity(string userName, string? password)
        {
            this.UserName = userName;
            this.Password = password;
        }

        public OpcClientIdentity(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            this.UserName = certificate.Subject;
            this.Certificate = certificate;
        }

        public string UserName { get; }

        public string? Password { get; }

        public System.Security.Cryptography.X509Certificates.X509Certificate2? Certificate { get; }
    }

    public sealed class OpcSubscription
    {
        private readonly OpcClient client;
        internal readonly List<(OpcMonitoredItem Item, OpcNodeManager Manager)> Items = new List<(OpcMonitoredItem, OpcNodeManager)>();

        internal OpcSubscription(OpcClient client) => this.client = client;

        public int Count => this.Items.Count;

        // Monitors the value of a node; the handler gets each change (the node id and the new value).
        public OpcStatusCode AddMonitoredItem(OpcNodeId nodeId, double samplingInterval, Action<OpcNodeId, OpcValue> handler)
        {
            var (node, manager) = this.client.Find(nodeId);
            if (node == null || manager == null)
                return OpcStatusCode.BadNodeIdUnknown;

            var item = new OpcMonitoredItem(node, OpcAttribute.Value, samplingInterval, value => OpcTaskSchedule.Run(() => handler(nodeId, value)));
            this.Items.Add((item, manager));
            manager.OnMonitoredItemCreated(new OpcMonitoredItemEventArgs(item));
            return OpcStatusCode.Good;
        }

        public void Unsubscribe()
        {
            foreach (var (item, manager) in this.Items)
            {
                item.Detach();
                manager.OnMonitoredItemDeleted(new OpcMonitoredItemEventArgs(item));
            }

            this.Items.Clear();
        }
    }

    public class OpcClient : IDisposable
    {
        private readonly List<OpcSubscription> subscriptions = new List<OpcSubscription>();
        private OpcServer? server;
        private OpcContext? context;
        private OpcFolderNode? ownObjectsFolder;

        public OpcClient(string serverAddress)
        {
            this.ServerAddress = new Uri(serverAddress);
        }

        public Uri ServerAddress { get; }

        public OpcClientIdentity? UserIdentity { get; set; }

        public OpcClientState State { get; private set; }

        public int SessionTimeout { get; set; }

        public void Connect()
        {
            Opc.Ua.UserIdentityToken token = this.UserIdentity == null
                ? new Opc.Ua.AnonymousIdentityToken()
                : this.UserIdentity.Certificate != null
                ? new Opc.Ua.X509IdentityToken()
                : new Opc.Ua.UserNameIdentityToken { UserName = this.UserIdentity.UserName, Password = this.UserIdentity.Password };

            this.server = OpcServer.Find(this.ServerAddress);
            if (this.server != null)
            {
                this.context = this.server.CreateSessionContext(token);
            }
            else
            {
                this.ownObjectsFolder = new OpcFolderNode(new OpcName("Objects"));
                this.ownObjectsFolder.Id = OpcObjectTypes.ObjectsFolder;
            }

            this.State = OpcClientState.Connected;
        }

        public void Disconnect()
        {
            foreach (var subscription in this.subscriptions)
                subscription.Unsubscribe();

            this.subscriptions.Clear();
            this.server = null;
            this.context = null;
            this.State = OpcClientState.Disconnected;
        }

        public void Dispose() => this.Disconnect();

        public IEnumerable<OpcValue> ReadNodes(IEnumerable<OpcReadNode> nodes)
        {
            var requests = nodes.ToList();
            var results = new OpcValue[requests.Count];
            var tokens = new List<(int Index, OpcNodeAccessToken Token, OpcNodeManager Manager)>();

            for (int index = 0; index < requests.Count; index++)
            {
                var (node, manager) = this.Find(requests[index].NodeId);
                if (node == null)
                    results[index] = new OpcValue(null, OpcStatusCode.BadNodeIdUnknown);
                else if (manager == null)
                    results[index] = requests[index].Attribute == OpcAttribute.Value ? new OpcValue(null, OpcStatusCode.BadAttributeIdInvalid) : new OpcValue(node.Name.Value);
                else
                    tokens.Add((index, new OpcNodeAccessToken(node, requests[index].Attribute), manager));
            }

            foreach (var group in tokens.GroupBy(t => t.Manager))
            {
                var collection = new OpcNodeAccessTokenCollection(group.Select(t => t.Token));
                lock (group.Key.SyncRoot)
                {
                    group.Key.OnBeforeRead(new OpcNodeAccessEventArgs(this.context!, collection));
                    group.Key.Read(this.context!, collection);
                }
            }

            foreach (var (index, token, _) in tokens)
            {
                var code = token.Result?.Code ?? OpcStatusCode.Good;
                results[index] = code.IsBad() ? new OpcValue(null, code) : token.Value ?? new OpcValue(null, OpcStatusCode.BadNotReadable);
            }

            return results;
        }

        public OpcValue ReadNode(OpcNodeId nodeId, OpcAttribute attribute = OpcAttribute.Value) => this.ReadNodes(new[] { new OpcReadNode(nodeId, attribute) }).First();

        public IReadOnlyList<OpcStatusCode> WriteNodes(IEnumerable<OpcWriteNode> nodes)
        {
            var requests = nodes.ToList();
            var results = new OpcStatusCode[requests.Count];
            var tokens = new List<(int Index, OpcNodeAccessToken Token, OpcNodeManager Manager)>();

            for (int index = 0; index < requests.Count; index++)
            {
                var (node, manager) = this.Find(requests[index].NodeId);
                if (node == null || manager == null)
                    results[index] = node == null ? OpcStatusCode.BadNodeIdUnknown : OpcStatusCode.BadNotWritable;
                else
                    tokens.Add((index, new OpcNodeAccessToken(node, OpcAttribute.Value, new OpcValue(requests[index].Value)), manager));
            }

            // The node manager is called without its lock held (as for monitored items): it may wait for its own work.
            foreach (var group in tokens.GroupBy(t => t.Manager))
                group.Key.Write(this.context!, new OpcNodeAccessTokenCollection(group.Select(t => t.Token)));

            foreach (var (index, token, _) in tokens)
                results[index] = token.Result?.Code ?? OpcStatusCode.Good;

            return results;
        }

        public OpcStatusCode WriteNode(OpcNodeId nodeId, object? value) => this.WriteNodes(new[] { new OpcWriteNode(nodeId, value) })[0];

        // The children of a node that the session may see.
        public IReadOnlyList<OpcNodeInfo> BrowseNode(OpcNodeId nodeId)
        {
            var (node, _) = this.Find(nodeId);
            if (node == null)
                throw new OpcException(OpcStatusCode.BadNodeIdUnknown, $"The node '{nodeId}' is unknown.");

            var result = new List<OpcNodeInfo>();
            foreach (var child in node.Children.ToList())
            {
                if (this.Find(child.Id).Node != null)
                    result.Add(new OpcNodeInfo(child));
            }

            return result;
        }

        // The type of a node: the address space holds no type nodes, so a node stands for its own type (without a base type).
        public OpcNodeTypeInfo GetNodeType(OpcNodeId nodeId)
        {
            var (node, _) = this.Find(nodeId);
            if (node == null)
                throw new OpcException(OpcStatusCode.BadNodeIdUnknown, $"The node '{nodeId}' is unknown.");

            return new OpcNodeTypeInfo(node.Id, node.Name, null, node);
        }

        // Calls a method of an object: the stand-in's address space holds no method that runs.
        public object?[] CallMethod(OpcNodeId objectId, OpcNodeId methodId, params object?[] inputArguments)
        {
            if (this.Find(objectId).Node == null || this.Find(methodId).Node is not OpcMethodNode)
                throw new OpcException(OpcStatusCode.BadNodeIdUnknown, $"The method '{methodId}' of '{objectId}' is unknown.");

            throw new OpcException(OpcStatusCode.BadNotSupported, $"The method '{methodId}' cannot be called.");
        }

        public OpcSubscription SubscribeNodes()
        {
            var subscription = new OpcSubscription(this);
            this.subscriptions.Add(subscription);
            return subscription;
        }

        public IEnumerable<OpcHistoryValue> ReadNodeHistory(OpcNodeId nodeId, DateTime? startTime, DateTime? endTime)
        {
            var (node, manager) = this.Find(nodeId);
            if (node == null)
                throw new OpcException(OpcStatusCode.BadNodeIdUnknown, $"The node '{nodeId}' is unknown.");

            var provider = manager?.RetrieveNodeHistoryProvider(node);
            if (provider == null)
                throw new OpcException(OpcStatusCode.BadHistoryOperationUnsupported, $"The node '{nodeId}' has no history.");

            return provider.ReadHistory(this.context!, startTime, endTime, OpcReadHistoryOptions.None).ToList();
        }

        public OpcStatusCollection UpdateNodeHistory(OpcNodeId nodeId, OpcValueCollection values)
        {
            var (node, manager) = this.Find(nodeId);
            var provider = node == null ? null : manager?.RetrieveNodeHistoryProvider(node);
            if (provider == null)
                return OpcStatusCollection.Create(node == null ? OpcStatusCode.BadNodeIdUnknown : OpcStatusCode.BadHistoryOperationUnsupported, values.Count);

            return provider.UpdateHistory(this.context!, new OpcHistoryModificationInfo(), values);
        }

        public System.IO.Stream OpenFile(OpcNodeId nodeId, System.IO.FileMode mode, System.IO.FileAccess access)
        {
            if (this.Find(nodeId).Node is not OpcFileNode fileNode)
                throw new OpcException(OpcStatusCode.BadNodeIdUnknown, $"The node '{nodeId}' is not a file.");

            return fileNode.File.Open(mode, access);
        }

        // The node of the server's address space (or the own one) if the session may see it.
        internal (OpcNode? Node, OpcNodeManager? Manager) Find(OpcNodeId nodeId)
        {
            if (this.State != OpcClientState.Connected)
                throw new OpcException(OpcStatusCode.BadNotConnected, "The client is not connected.");

            if (this.server == null)
                return (nodeId == OpcObjectTypes.ObjectsFolder ? this.ownObjectsFolder : null, null);

            var (node, manager) = this.server.FindNode(nodeId);
            if (node == null || manager == null)
                return (node, manager);

            lock (manager.SyncRoot)
                return manager.IsNodeAccessible(this.context!, nodeId, node) ? (node, manager) : (null, null);
        }
    }
}

namespace Opc.UaFx
{
    // A byte string value.
    public sealed class ByteString
    {
        public ByteString(byte[] value) => this.Value = value;

        public byte[] Value { get; }
    }

    // A path of browse names below a node.
    public sealed class OpcNamePath : List<OpcName>
    {
    }

    // The type of a node with the type it derives from.
    public sealed class OpcNodeTypeInfo : IOpcNodeInfo
    {
        public OpcNodeTypeInfo(OpcNodeId id, OpcName name, OpcNodeTypeInfo? baseType)
        {
            this.Id = id;
            this.Name = name;
            this.BaseType = baseType;
        }

        internal OpcNodeTypeInfo(OpcNodeId id, OpcName name, OpcNodeTypeInfo? baseType, OpcNode node)
            : this(id, name, baseType) => this.node = node;

        private readonly OpcNode? node;

        // The node below the type at the path of browse names (null: the type has none).
        public IOpcNodeInfo? Child(OpcNamePath path)
        {
            var current = this.node;
            foreach (var name in path)
                current = current?.Children.FirstOrDefault(c => c.Name.Value == name.Value);

            return current;
        }

        public OpcNodeId Id { get; }

        public OpcName Name { get; }

        public OpcNodeTypeInfo? BaseType { get; }

        IOpcNodeInfo? IOpcNodeInfo.Parent => this.BaseType;
    }

    public sealed class OpcSimpleAttributeOperand
    {
        public OpcAttribute Attribute { get; set; } = OpcAttribute.Value;

        public OpcNamePath NodePath { get; set; } = new OpcNamePath();

        public OpcNodeId NodeId { get; set; } = OpcNodeId.Null;
    }

    public sealed class OpcEventFilter
    {
        public List<OpcSimpleAttributeOperand> SelectClause { get; } = new List<OpcSimpleAttributeOperand>();
    }
}

namespace Opc.UaFx
{
    // The licence key of the SDK (the stand-in checks nothing).
    public static class Licenser
    {
        public static string? LicenseKey { get; set; }
    }

    public static class OpcAutomatism
    {
        public static bool UseDynamicTypeRegistration { get; set; } = true;
    }

    // Where the SDK runs its callbacks (the notifications of monitored items): on the custom scheduler if one is set.
    public static class OpcTaskSchedule
    {
        public delegate void Scheduler(Action callback);

        public static Scheduler? CustomScheduler { get; set; }

        internal static void Run(Action callback)
        {
            if (CustomScheduler is { } scheduler)
                scheduler(callback);
            else
                callback();
        }
    }

    public sealed class OpcTypeResolveEventArgs : EventArgs
    {
        public OpcTypeResolveEventArgs(OpcNodeId typeId) => this.TypeId = typeId;

        public OpcNodeId TypeId { get; }

        // The .NET type of the events of the type (null: the generic event).
        public Type? Type { get; set; }
    }

    public delegate void OpcTypeResolveEventHandler(object? sender, OpcTypeResolveEventArgs e);

    public class OpcEvent
    {
        // Asked for the .NET type of an event type's events (the stand-in's address space raises no events).
        public static event OpcTypeResolveEventHandler? TypeResolve;
    }
}
