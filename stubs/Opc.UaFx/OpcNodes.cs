// Stand-in for the maker's OPC UA SDK (Opc.UaFx), which no package registry serves: the node ids, names, values
// and node classes of an address space held in memory. It holds only the members its callers use and does not speak
// the OPC UA protocol.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.UaFx
{
    public enum OpcStatusCode : uint
    {
        Good = 0,
        Uncertain = 0x40000000,
        Bad = 0x80000000,
        BadNodeIdUnknown = 0x80340000,
        BadAttributeIdInvalid = 0x80350000,
        BadNotReadable = 0x803A0000,
        BadNotWritable = 0x803B0000,
        BadTypeMismatch = 0x80740000,
        BadNotSupported = 0x803D0000,
        BadWriteNotSupported = 0x80730000,
        BadUserAccessDenied = 0x801F0000,
        BadIdentityTokenRejected = 0x80210000,
        BadHistoryOperationUnsupported = 0x80720000,
        BadNotConnected = 0x808A0000,
        BadTcpEndpointUrlInvalid = 0x80830000,
        BadResourceUnavailable = 0x80040000,
    }

    public static class OpcStatusCodeExtensions
    {
        public static bool IsBad(this OpcStatusCode code) => ((uint)code & 0x80000000) != 0;
        public static bool IsGood(this OpcStatusCode code) => ((uint)code & 0xC0000000) == 0;
    }

    public enum OpcAttribute
    {
        NodeId = 1,
        NodeClass = 2,
        BrowseName = 3,
        DisplayName = 4,
        Description = 5,
        Value = 13,
        DataType = 14,
    }

    public enum OpcNodeCategory
    {
        Object = 1,
        Variable = 2,
        Method = 4,
    }

    public sealed class OpcNodeId : IEquatable<OpcNodeId>
    {
        public static readonly OpcNodeId Null = new OpcNodeId(0, 0);

        public OpcNodeId(object value, int namespaceIndex = 0)
        {
            this.Value = value;
            this.NamespaceIndex = namespaceIndex;
        }

        public object Value { get; }

        public int NamespaceIndex { get; }

        // "ns=2;s=Name/Child" or "i=85": the text form of a node id.
        public static OpcNodeId Parse(string text)
        {
            int ns = 0;
            if (text.StartsWith("ns=", StringComparison.Ordinal))
            {
                int end = text.IndexOf(';');
                if (end < 0)
                    throw new FormatException("Invalid node id: " + text);
                ns = int.Parse(text.Substring(3, end - 3));
                text = text.Substring(end + 1);
            }

            if (text.StartsWith("i=", StringComparison.Ordinal) && uint.TryParse(text.Substring(2), out uint number))
                return new OpcNodeId(number, ns);
            if (text.StartsWith("s=", StringComparison.Ordinal))
                return new OpcNodeId(text.Substring(2), ns);

            throw new FormatException("Invalid node id: " + text);
        }

        public bool Equals(OpcNodeId? other) => other is not null && other.NamespaceIndex == this.NamespaceIndex && Equals(other.Value, this.Value);

        public override bool Equals(object? obj) => obj is OpcNodeId other && this.Equals(other);

        public override int GetHashCode() => HashCode.Combine(this.NamespaceIndex, this.Value);

        public static bool operator ==(OpcNodeId? a, OpcNodeId? b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(OpcNodeId? a, OpcNodeId? b) => !(a == b);

        public static implicit operator OpcNodeId(string text) => Parse(text);

        public override string ToString() => (this.NamespaceIndex != 0 ? "ns=" + this.NamespaceIndex + ";" : "") + (this.Value is string ? "s=" : "i=") + this.Value;
    }

    public static class OpcObjectTypes
    {
        public static readonly OpcNodeId ObjectsFolder = new OpcNodeId(85u);
    }

    public sealed class OpcName
    {
        public OpcName(string value, int namespaceIndex = 0)
        {
            this.Value = value;
            this.NamespaceIndex = namespaceIndex;
        }

        public string Value { get; }

        public int NamespaceIndex { get; }

        public override string ToString() => this.Value;
    }

    public sealed class OpcText
    {
        public OpcText(string? value) => this.Value = value;

        public string? Value { get; }

        public static implicit operator OpcText(string? value) => new OpcText(value);

        public override string? ToString() => this.Value;
    }

    public sealed class OpcValue
    {
        public OpcValue(object? value, OpcStatusCode status = OpcStatusCode.Good, DateTime? sourceTimestamp = null)
        {
            this.Value = value;
            this.Status = status;
            this.SourceTimestamp = sourceTimestamp;
        }

        public object? Value { get; }

        public OpcStatusCode Status { get; }

        public DateTime? SourceTimestamp { get; }

        public T As<T>(T defaultValue = default!) => this.Value is T value ? value : defaultValue;

        public override string ToString() => this.Value + " (" + this.Status + ")";
    }

    public sealed class OpcResult
    {
        public OpcResult(OpcStatusCode code) => this.Code = code;

        public OpcResult(OpcStatusCode code, string description)
            : this(code) => this.Description = description;

        public OpcStatusCode Code { get; }

        public string? Description { get; }
    }

    public readonly struct OpcRange : IEquatable<OpcRange>
    {
        public static readonly OpcRange Empty = default;

        public OpcRange(int start, int end)
        {
            this.Start = start;
            this.End = end;
        }

        public int Start { get; }

        public int End { get; }

        public bool Equals(OpcRange other) => other.Start == this.Start && other.End == this.End;

        public override bool Equals(object? obj) => obj is OpcRange other && this.Equals(other);

        public override int GetHashCode() => HashCode.Combine(this.Start, this.End);

        public static bool operator ==(OpcRange a, OpcRange b) => a.Equals(b);

        public static bool operator !=(OpcRange a, OpcRange b) => !a.Equals(b);
    }

    public interface IOpcNodeInfo
    {
        OpcNodeId Id { get; }

        OpcName Name { get; }

        IOpcNodeInfo? Parent { get; }
    }

    public interface IOpcNode : IOpcNodeInfo
    {
    }

    public abstract class OpcNode : IOpcNode
    {
        private readonly List<OpcNode> children = new List<OpcNode>();

        protected OpcNode(OpcName name)
        {
            this.Name = name;
            this.Id = OpcNodeId.Null;
        }

        protected OpcNode(IOpcNode? parent, OpcName name)
            : this(name)
        {
            if (parent is OpcNode parentNode)
            {
                this.Parent = parentNode;
                parentNode.AddChild(this);
            }
        }

        public OpcNodeId Id { get; internal set; }

        public OpcName Name { get; }

        public OpcText? DisplayName { get; set; }

        public OpcText? Description { get; set; }

        public object? Tag { get; set; }

        public OpcNode? Parent { get; internal set; }

        IOpcNodeInfo? IOpcNodeInfo.Parent => this.Parent;

        // A copy: a client browses the Objects folder while the servers' node managers add and remove their roots.
        public IReadOnlyList<OpcNode> Children
        {
            get { lock (this.children) return this.children.ToArray(); }
        }

        public abstract OpcNodeCategory Category { get; }

        internal void RemoveChild(OpcNode child)
        {
            lock (this.children)
                this.children.Remove(child);
        }

        internal void AddChild(OpcNode child)
        {
            child.Parent = this;
            lock (this.children)
                this.children.Add(child);
        }

        internal IEnumerable<OpcNode> DescendantsAndSelf() => new[] { this }.Concat(this.Children.SelectMany(c => c.DescendantsAndSelf()));
    }

    public class OpcFolderNode : OpcNode
    {
        public OpcFolderNode(OpcName name)
            : base(name)
        {
        }

        public OpcFolderNode(IOpcNode parent, OpcName name)
            : base(parent, name)
        {
        }

        public override OpcNodeCategory Category => OpcNodeCategory.Object;
    }

    public class OpcVariableNode : OpcNode
    {
        private object? value;
        private OpcStatusCode status;
        private DateTime timestamp;

        public OpcVariableNode(IOpcNode? parent, OpcName name, object? value = null)
            : base(parent, name)
        {
            this.value = value;
            this.timestamp = DateTime.UtcNow;
        }

        // Raised after Value, Status or Timestamp changed (the monitored items of the node listen to it).
        internal event Action<OpcVariableNode>? Changed;

        public override OpcNodeCategory Category => OpcNodeCategory.Variable;

        public object? Value { get => this.value; set => this.value = value; }

        public OpcStatusCode Status { get => this.status; set => this.status = value; }

        public DateTime Timestamp { get => this.timestamp; set => this.timestamp = value; }

        public Type? DataType { get; set; }

        public bool IsWritable { get; set; } = true;

        // Sets value, status and timestamp at once and reports the change to the node's monitored items.
        public void ApplyChanges(object? value, OpcStatusCode status, DateTime timestamp)
        {
            this.value = value;
            this.status = status;
            this.timestamp = timestamp;
            this.Changed?.Invoke(this);
        }

        internal OpcValue ToOpcValue() => new OpcValue(this.value, this.status, this.timestamp);
    }

    public class OpcDataVariableNode : OpcVariableNode
    {
        public OpcDataVariableNode(IOpcNode? parent, OpcName name, object? value = null)
            : base(parent, name, value)
        {
        }
    }

    public sealed class OpcMethodNode : OpcNode
    {
        public OpcMethodNode(IOpcNode? parent, OpcName name)
            : base(parent, name)
        {
        }

        public override OpcNodeCategory Category => OpcNodeCategory.Method;
    }
}

namespace Opc.Ua
{
    public abstract class UserIdentityToken
    {
    }

    public sealed class AnonymousIdentityToken : UserIdentityToken
    {
    }

    // A certificate's token: the stand-in's server accepts none.
    public sealed class X509IdentityToken : UserIdentityToken
    {
    }

    public sealed class UserNameIdentityToken : UserIdentityToken
    {
        public string? UserName { get; set; }

        public string? Password { get; set; }
    }

    public enum BuiltInType
    {
        Null = 0,
        Boolean = 1,
        SByte = 2,
        Byte = 3,
        Int16 = 4,
        UInt16 = 5,
        Int32 = 6,
        UInt32 = 7,
        Int64 = 8,
        UInt64 = 9,
        Float = 10,
        Double = 11,
        String = 12,
        DateTime = 13,
        ByteString = 15,
    }
}
