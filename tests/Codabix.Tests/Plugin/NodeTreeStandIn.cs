using System.Collections.Concurrent;
using System.Reflection;
using Codabix.EntityModel;

namespace Codabix.Tests.Plugin;

/// <summary>
/// Stand-in for the engine's node tree (the engine is not in the build yet): nodes keep their value and the readers and
/// writers registered on them; the lock and the services answer the members the plugin code calls, the rest return their default.
/// </summary>
internal sealed class NodeTreeStandIn : ICodabixServiceProvider
{
    private readonly ConcurrentDictionary<string, Node> nodes = new();

    public NodeTreeStandIn()
    {
        this.Lock = StandIn<ICodabixNodeLock>.Create(new()
        {
            ["get_Mode"] = _ => CodabixNodeLockMode.ReadWrite,
            ["FindNode"] = a => this.Find(a[0]!.ToString()!),
            ["WriteNodeValuesScheduled"] = a => this.Write((IEnumerable<CodabixWriteNodeValueTuple>)a[0]!),
            ["CreateNode"] = a => this.Create((CodabixNodeStructure)a[0]!),
            ["WriteNodeValues"] = a => this.Write((IEnumerable<CodabixWriteNodeValueTuple>)a[0]!),
            // an entity's Save (the S7 wizard saves the channel's settings) finds no node here (GetNode) and commits nothing
            ["BeginTransaction"] = _ => StandIn<ICodabixNodeLockTransaction>.Create(new()),
        });
        this.NodeService = StandIn<ICodabixNodeService>.Create(new()
        {
            ["EnterLock"] = _ => this.Lock,
            ["EnterLockAsync"] = _ => Task.FromResult(this.Lock),
            ["get_CurrentNodeLock"] = _ => this.Lock,
            ["WriteNodeValuesScheduled"] = a => this.Write((IEnumerable<CodabixWriteNodeValueTuple>)a[0]!),
        });
        this.EntityService = StandIn<ICodabixEntityService>.Create(new()
        {
            ["get_NodeService"] = _ => this.NodeService,
            ["Lock"] = _ => this.Lock,
            ["LockRead"] = _ => this.Lock,
            ["LockWrite"] = _ => this.Lock,
            ["GetNode"] = a => { a[^1] = default(CodabixNodeRetrievalResult); return null; },
        });
    }

    public ICodabixNodeLock Lock { get; }

    public ICodabixNodeService NodeService { get; }

    public ICodabixEntityService EntityService { get; }

    /// <summary>The structures of the nodes created through the lock (each becomes a node named /created/NAME).</summary>
    public List<CodabixNodeStructure> Created { get; } = new();

    public Node Add(string path, CodabixTypeCode type) => this.nodes[path] = new Node(path, CodabixType.GetType(type));

    public IEnumerable<T> GetServices<T>() where T : ICodabixService => new[] { this.NodeService }.OfType<T>();

    private ICodabixNode Create(CodabixNodeStructure structure)
    {
        this.Created.Add(structure);
        return (this.nodes["/created/" + structure.Name] = new Node("/created/" + structure.Name, structure.ValueType)).Proxy;
    }

    private ICodabixNode? Find(string path) => this.nodes.TryGetValue(path, out var node) ? node.Proxy : null;

    private object? Write(IEnumerable<CodabixWriteNodeValueTuple> values)
    {
        foreach (var value in values)
            this.nodes.Values.Single(n => n.Proxy == value.Node).Value = value.Value;
        return null;
    }

    public sealed class Node
    {
        public Node(string path, CodabixType valueType)
        {
            this.Proxy = StandIn<ICodabixNode>.Create(new()
            {
                ["get_Identifier"] = _ => this.identifier,
                ["get_Children"] = _ => Array.Empty<ICodabixNode>(),
                ["get_Name"] = _ => path.Split('/').Last(),
                ["get_Path"] = _ => path,
                ["GetNodePath"] = _ => new CodabixNodePath(path),
                ["get_Type"] = _ => CodabixNodeType.Value,
                ["get_ValueType"] = _ => valueType,
                ["get_Value"] = _ => this.Value,
                ["RegisterReader"] = a => { this.Readers.Add((ICodabixNodeReader)a[0]!); return null; },
                ["RegisterWriter"] = a => { this.Writers.Add((ICodabixNodeWriter)a[0]!); return null; },
                ["UnregisterReader"] = a => this.Readers.Remove((ICodabixNodeReader)a[0]!),
                ["UnregisterWriter"] = a => this.Writers.Remove((ICodabixNodeWriter)a[0]!),
            });
        }

        private readonly CodabixNodeIdentifier identifier = new(0, Guid.NewGuid());

        public ICodabixNode Proxy { get; }

        public volatile CodabixNodeValue? Value;

        public List<ICodabixNodeReader> Readers { get; } = new();

        public List<ICodabixNodeWriter> Writers { get; } = new();
    }
}

/// <summary>
/// An interface implementation answering the named members and returning the default for the others.
/// </summary>
public class StandIn<T> : DispatchProxy where T : class
{
    private Dictionary<string, Func<object?[], object?>> members = new();

    public static T Create(Dictionary<string, Func<object?[], object?>> members)
    {
        var proxy = Create<T, StandIn<T>>();
        ((StandIn<T>)(object)proxy).members = members;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        if (this.members.TryGetValue(method!.Name, out var member))
            return member(args ?? Array.Empty<object?>());
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
