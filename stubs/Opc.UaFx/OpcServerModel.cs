// Stand-in for the maker's OPC UA SDK (Opc.UaFx), which no package registry serves: what a node manager of the server
// works with (context and identity of a session, access tokens, monitored items, history, files). It holds only the
// members its callers use and does not speak the OPC UA protocol.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Opc.UaFx
{
    public class OpcIdentity
    {
        public OpcIdentity(Opc.Ua.UserIdentityToken token) => this.Token = token;

        public Opc.Ua.UserIdentityToken Token { get; }
    }

    public sealed class OpcContext
    {
        internal OpcContext(Server.OpcServer server, OpcIdentity identity)
        {
            this.Server = server;
            this.Identity = identity;
        }

        public Server.OpcServer Server { get; }

        public OpcIdentity Identity { get; }
    }

    public sealed class OpcNodeAccessToken
    {
        internal OpcNodeAccessToken(IOpcNode node, OpcAttribute attribute, OpcValue? value = null, OpcRange range = default)
        {
            this.Node = node;
            this.Attribute = attribute;
            this.Value = value;
            this.Range = range;
        }

        public IOpcNode Node { get; }

        public OpcAttribute Attribute { get; }

        public OpcRange Range { get; }

        // The value written (Write) or read (Read).
        public OpcValue? Value { get; set; }

        public OpcResult? Result { get; set; }
    }

    public sealed class OpcNodeAccessTokenCollection : IEnumerable<OpcNodeAccessToken>
    {
        private readonly List<OpcNodeAccessToken> tokens;

        internal OpcNodeAccessTokenCollection(IEnumerable<OpcNodeAccessToken> tokens) => this.tokens = tokens.ToList();

        public int Count => this.tokens.Count;

        public OpcNodeAccessToken this[int index] => this.tokens[index];

        public IEnumerator<OpcNodeAccessToken> GetEnumerator() => this.tokens.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public sealed class OpcNodeAccessEventArgs : EventArgs
    {
        internal OpcNodeAccessEventArgs(OpcContext context, OpcNodeAccessTokenCollection tokens)
        {
            this.Context = context;
            this.Tokens = tokens;
        }

        public OpcContext Context { get; }

        public OpcNodeAccessTokenCollection Tokens { get; }
    }

    public sealed class OpcMonitoredItem
    {
        private readonly Action<OpcValue> notify;

        internal OpcMonitoredItem(OpcNode node, OpcAttribute attribute, double samplingInterval, Action<OpcValue> notify)
        {
            this.Node = node;
            this.Attribute = attribute;
            this.SamplingInterval = samplingInterval;
            this.notify = notify;
            this.IsMonitoringEnabled = true;

            if (node is OpcVariableNode variable && attribute == OpcAttribute.Value)
                variable.Changed += this.OnChanged;
        }

        public OpcNode Node { get; }

        public OpcAttribute Attribute { get; }

        public double SamplingInterval { get; internal set; }

        public bool IsMonitoringEnabled { get; internal set; }

        internal void Detach()
        {
            this.IsMonitoringEnabled = false;
            if (this.Node is OpcVariableNode variable)
                variable.Changed -= this.OnChanged;
        }

        private void OnChanged(OpcVariableNode node)
        {
            if (this.IsMonitoringEnabled)
                this.notify(node.ToOpcValue());
        }
    }

    public sealed class OpcMonitoredItemEventArgs : EventArgs
    {
        internal OpcMonitoredItemEventArgs(OpcMonitoredItem item)
        {
            this.Item = item;
            this.Node = item.Node;
        }

        public OpcMonitoredItem Item { get; }

        public IOpcNode Node { get; }
    }

    public sealed class OpcHistoryValue
    {
        public OpcHistoryValue(object? value, DateTime timestamp, OpcStatusCode status)
        {
            this.Value = value;
            this.Timestamp = timestamp;
            this.Status = status;
        }

        public object? Value { get; }

        public DateTime Timestamp { get; }

        public OpcStatusCode Status { get; }
    }

    public sealed class OpcHistoryModificationInfo
    {
    }

    public enum OpcReadHistoryOptions
    {
        None = 0,
    }

    public enum OpcDeleteHistoryOptions
    {
        None = 0,
    }

    public sealed class OpcValueCollection : List<OpcValue>
    {
    }

    public sealed class OpcStatusCollection : List<OpcStatusCode>
    {
        public static OpcStatusCollection Create(OpcStatusCode code, int count)
        {
            var result = new OpcStatusCollection();
            result.AddRange(Enumerable.Repeat(code, count));
            return result;
        }
    }

    public interface IOpcNodeHistoryProvider
    {
        OpcStatusCollection CreateHistory(OpcContext context, OpcHistoryModificationInfo info, OpcValueCollection values);

        OpcStatusCollection DeleteHistory(OpcContext context, OpcHistoryModificationInfo info, OpcValueCollection values);

        OpcStatusCollection DeleteHistory(OpcContext context, OpcHistoryModificationInfo info, IEnumerable<DateTime> timestamps);

        OpcStatusCollection DeleteHistory(OpcContext context, OpcHistoryModificationInfo info, DateTime? startTime, DateTime? endTime, OpcDeleteHistoryOptions options);

        IEnumerable<OpcHistoryValue> ReadHistory(OpcContext context, DateTime? startTime, DateTime? endTime, OpcReadHistoryOptions options);

        OpcStatusCollection ReplaceHistory(OpcContext context, OpcHistoryModificationInfo info, OpcValueCollection values);

        OpcStatusCollection UpdateHistory(OpcContext context, OpcHistoryModificationInfo info, OpcValueCollection values);
    }

    // A file that a file node of the address space gives access to.
    public abstract class OpcFileInfo
    {
        protected OpcFileInfo(FileInfo fileInfo) => this.UnderlyingFileInfo = fileInfo;

        public FileInfo UnderlyingFileInfo { get; }

        public virtual bool IsReadOnly => this.UnderlyingFileInfo.IsReadOnly;

        public Stream Open(FileMode mode, FileAccess access, FileShare share = FileShare.Read) => this.OpenCore(mode, access, share);

        protected virtual Stream OpenCore(FileMode mode, FileAccess access, FileShare share) => this.UnderlyingFileInfo.Open(mode, access, share);
    }

    public sealed class OpcFileNode : OpcNode
    {
        public OpcFileNode(IOpcNode? parent, OpcName name, OpcFileInfo file)
            : base(parent, name) => this.File = file;

        public OpcFileInfo File { get; }

        public override OpcNodeCategory Category => OpcNodeCategory.Object;
    }
}

namespace Opc.UaFx.Server
{
    // Gives each node of a node manager its id.
    public abstract class OpcNodeIdFactory
    {
        public abstract OpcNodeId Create(OpcNode node, int namespaceIndex);
    }

    // Ids by name: the names of the node and its parents (below the Objects folder), joined by the separator.
    public sealed class OpcNominalNodeIdFactory : OpcNodeIdFactory
    {
        public char Separator { get; set; } = '/';

        public override OpcNodeId Create(OpcNode node, int namespaceIndex)
        {
            var names = new List<string>();
            for (var current = node; current != null && current.Id != OpcObjectTypes.ObjectsFolder; current = current.Parent)
                names.Insert(0, current.Name.Value);

            return new OpcNodeId(string.Join(this.Separator, names), namespaceIndex);
        }
    }

    // A user-name identity the server accepts: the password given at login is transformed and compared with the stored one.
    public class OpcServerIdentity
    {
        private readonly byte[] password;

        public OpcServerIdentity(string userName, byte[] password)
        {
            this.UserName = userName;
            this.password = password;
        }

        public string UserName { get; }

        public bool Verify(string? password) => this.TransformPassword(password).AsSpan().SequenceEqual(this.password);

        protected virtual byte[] TransformPassword(string? password) => System.Text.Encoding.UTF8.GetBytes(password ?? "");
    }
}
