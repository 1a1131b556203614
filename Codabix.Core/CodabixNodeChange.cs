/*
 * Records which node changed and what kind of change it was, as a pair fixed at construction;
 * neither value is checked for null.
 */
namespace Codabix
{
    using System.Diagnostics;

    public class CodabixNodeChange
    {
        public CodabixNodeChange(ICodabixNode node, CodabixNodeChangeType changeType)
        {
            this.node = node;
            this.changeType = changeType;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixNode node;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixNodeChangeType changeType;

        public ICodabixNode Node => this.node;
        public CodabixNodeChangeType ChangeType => this.changeType;
    }
}
