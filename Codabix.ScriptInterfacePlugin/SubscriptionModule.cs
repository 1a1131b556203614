/*
 * Script object that defines three properties typed over SubscriptionHandle, each backed by its
 * own getter and defined through the runtime of the given NodeScriptObject2. The first passes
 * false as the last argument, the other two pass true.
 */
using Codabix;
using Jurassic.Library;

internal sealed partial class SubscriptionModule : ObjectInstance
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly NodeScriptObject2 scriptObject;

    public SubscriptionModule(NodeScriptObject2 nodeScriptObject)
        : base(nodeScriptObject.Engine)
    {
        scriptObject = nodeScriptObject;
        ScriptRuntime runtime = nodeScriptObject.GetRuntime();
        runtime.DefineProperty<SubscriptionHandle>(this, StringLookup.Get(2120466134), GetFirstProperty, null, false);
        runtime.DefineProperty<SubscriptionHandle>(this, StringLookup.Get(2120464989), GetSecondProperty, null, true);
        runtime.DefineProperty<SubscriptionHandle>(this, StringLookup.Get(2120465004), GetThirdProperty, null, true);
    }

    public sealed partial class SubscriptionHandle
    {
        private readonly ICodabixNodeSubscription subscription;

        private EventSubscription handler;

        private ArrayInstance items;

        /// <summary>
        /// Only the wrapped subscription is set at construction; handler and items start out null.
        /// </summary>
        public SubscriptionHandle(ICodabixNodeSubscription nodeSubscription)
        {
            subscription = nodeSubscription;
        }
    }
}
