/*
 * Routes node value conversion through a script function. Convert packs the value and the
 * direction into a ConvertState and enters write access on the owner runtime's node lock and then
 * the subscription host's sync root. It then invokes the subscription synchronously with an
 * argument provider and casts the result to CodabixNodeValue.
 */
using Codabix;
using Jurassic;
using Jurassic.Library;
using System;
using System.Diagnostics;
using Jurassic.Compiler;

internal sealed partial class NodeScriptObject
{
    private sealed partial class ScriptValueConverter : ICodabixNodeValueConverter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly NodeScriptObject2 _Owner;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EventSubscription _Subscription;

        public ScriptValueConverter(NodeScriptObject2 owner, EventSubscription subscription)
        {
            _Owner = owner;
            _Subscription = subscription;
        }

        /// <summary>
        /// isGetter is kept as isReverse; the call blocks the caller while holding both locks, so
        /// script work done here delays other code waiting on those locks.
        /// </summary>
        public CodabixNodeValue Convert(CodabixNodeValue value, bool isGetter)
        {
            var state = new ConvertState();
            state.converter = this;
            state.inputValue = value;
            state.isReverse = isGetter;
            using var _ = _Owner.GetRuntime().GetNodeLock().EnterAccessLevel(CodabixNodeLockAccessLevel.Write);
            lock (_Subscription.GetRuntime().GetHost().GetSyncRoot())
                return (CodabixNodeValue)_Subscription.Invoke(new Func<object[]>(state.GetArguments));
        }

        internal sealed partial class ConvertState
        {
            public ScriptValueConverter converter = null!;
            public CodabixNodeValue inputValue;
            public bool isReverse;
        }
    }
}
