using System.Collections.Generic;
using Codabix;
using Jurassic;
using Jurassic.Library;

// codabix.subscribeNodes(nodes, interval[, forceUpdate]) subscribes nodes (a node or an array; their readers read them each
// interval ms): the subscription shows nodes, interval and forceUpdate; codabix.unsubscribeNodes(subscription) ends it, and
// so does the end of the script.
internal sealed partial class SubscriptionModule
{
    private object GetFirstProperty(SubscriptionHandle handle) => handle.GetNodes(scriptObject);

    private object GetSecondProperty(SubscriptionHandle handle) => handle.GetSubscription().Interval is int interval ? (double)interval : Null.Value;

    private object GetThirdProperty(SubscriptionHandle handle) => handle.GetSubscription().ForceUpdate;

    public object Subscribe(object thisObject, object[] arguments)
    {
        var nodes = new List<ICodabixNode>();
        object items = arguments.Length > 0 ? arguments[0] : Undefined.Value;
        foreach (object item in items is ArrayInstance array ? array.ElementValues : new[] { items })
        {
            nodes.Add(scriptObject.ResolveNode(item, true));
        }
        int? interval = arguments.Length > 1 && arguments[1] is not Undefined and not Null ? TypeConverter.ToInt32(arguments[1]) : null;
        bool forceUpdate = arguments.Length > 2 && TypeConverter.ToBoolean(arguments[2]);
        var handle = new SubscriptionHandle(scriptObject.GetCurrentLock().SubscribeNodes(nodes, interval, forceUpdate));
        handle.Attach(scriptObject.GetRuntime());
        return new BoxedValue<SubscriptionHandle>(this, handle);
    }

    public object Unsubscribe(object thisObject, object[] arguments)
    {
        if (arguments.Length == 0 || arguments[0] is not IResultSource<SubscriptionHandle> source)
        {
            throw new JavaScriptException(ErrorType.TypeError, "unsubscribeNodes(subscription) needs a subscription.");
        }
        source.Value.Release();
        return Undefined.Value;
    }

    public sealed partial class SubscriptionHandle
    {
        public ICodabixNodeSubscription GetSubscription() => subscription;

        public ArrayInstance GetNodes(NodeScriptObject2 owner)
        {
            if (items == null)
            {
                items = owner.Engine.Array.New();
                foreach (ICodabixNode node in subscription.Nodes)
                {
                    items.Push(owner.GetNodeObject(node));
                }
            }
            return items;
        }

        /// <summary>Ends the subscription when the script ends.</summary>
        public void Attach(ScriptRuntime runtime)
        {
            handler = EventSubscription.Create(runtime, null, null, () => Remove(runtime), true);
        }

        public void Release() => handler.Release();

        private void Remove(ScriptRuntime runtime)
        {
            PluginServiceHost host = runtime.GetSession().GetServiceHost();
            if (host.GetNodeService().CurrentNodeLock is ICodabixNodeLock current)
            {
                current.UnsubscribeNodes(subscription);
                return;
            }
            host.RunBackground(async () =>
            {
                using ICodabixNodeLock nodeLock = await host.AcquireNodeLockAsync();
                nodeLock.UnsubscribeNodes(subscription);
            });
        }
    }
}
