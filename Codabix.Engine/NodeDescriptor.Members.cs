using System;
using System.Linq;
using Codabix;
using Newtonsoft.Json.Linq;

// NodeDescriptor: the node state of a script engine client of a configuration session; the configuration handler uses it
// to tell whether a node is served by a module (a device or another plugin reads or writes its value).
internal sealed partial class NodeDescriptor
{
    public NodeDescriptor(Codabix.Handlers.Configuration.ConfigurationHandler configuration, Action<JObject> upload, Func<bool> download, int interval)
        : base(configuration, upload, download, interval)
    {
    }

    /// <summary>Whether a module (a reader or writer of a plugin) serves the value of the node.</summary>
    public bool HasFieldbusAssigned(ICodabixNode node)
    {
        return node.NodeReaders.Any() || node.NodeWriters.Any();
    }

    protected override void ProcessMessage(JObject configuration)
    {
        this.executedScriptFunctionArguments = configuration;
        this.executedScriptFunctionArgumentAdded = true;
        this.Signal();
    }

    protected override void Publish()
    {
        lock (SyncRoot)
        {
            this.FlushQueue();
        }
    }

    /// <summary>Sends the arguments of the script function call that was received last (called under the lock).</summary>
    protected override void FlushQueue()
    {
        if (!this.executedScriptFunctionArgumentAdded)
        {
            return;
        }

        this.executedScriptFunctionArgumentAdded = false;
        this.Upload(this.executedScriptFunctionArguments);
    }
}
