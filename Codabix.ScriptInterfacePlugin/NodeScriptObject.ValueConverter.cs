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
        private readonly NodeScriptObject2 _CodabixList;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EventSubscription _Func;

        public ScriptValueConverter(NodeScriptObject2 codabixList, EventSubscription func)
        {
            _CodabixList = codabixList;
            _Func = func;
        }

        public CodabixNodeValue Convert(CodabixNodeValue value, bool isGetter)
        {
            var state = new ConvertState();
            state.converter = this;
            state.inputValue = value;
            state.isReverse = isGetter;
            using var _ = _CodabixList.GetRuntime().GetNodeLock().EnterAccessLevel(CodabixNodeLockAccessLevel.Write);
            lock (_Func.GetRuntime().GetHost().GetSyncRoot())
                return (CodabixNodeValue)_Func.Invoke(new Func<object[]>(state.GetArguments));
        }

        internal sealed partial class ConvertState
        {
            public ScriptValueConverter converter = null!;
            public CodabixNodeValue inputValue;
            public bool isReverse;
        }
    }
}
