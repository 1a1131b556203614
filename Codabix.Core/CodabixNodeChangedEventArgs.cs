using System;
using System.Diagnostics;

namespace Codabix
{
    /// <summary>
    /// <c><see cref="CodabixNodeChangedEventArgs"/></c> contains data related to the <c><see cref="ICodabixNodeLock.NodeChanged"/></c> event.
    /// </summary>
    public class CodabixNodeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Hidden from the debugger; NodeLock and Change expose the same values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixNodeLock _nodeLock;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixNodeChange _change;

        /// <summary>
        /// Initializes a new instance of the <c><see cref="CodabixNodeChangedEventArgs"/></c> class.
        /// </summary>
        /// <param name="nodeLock">The <c><see cref="ICodabixNodeLock"/></c>.</param>
        /// <param name="change">The <c><see cref="CodabixNodeChange"/></c> that occurred.</param>
        public CodabixNodeChangedEventArgs( ICodabixNodeLock nodeLock, CodabixNodeChange change )
        {
            // Neither argument is checked, so a null lock or change passes straight through to the
            // properties.
            _nodeLock = nodeLock;
            _change = change;
        }

        /// <summary>
        /// Gets the <c><see cref="ICodabixNodeLock"/></c>.
        /// </summary>
        public ICodabixNodeLock NodeLock => _nodeLock;

        /// <summary>
        /// Gets the <c><see cref="CodabixNodeChange"/></c> that occurred.
        /// </summary>
        public CodabixNodeChange Change => _change;
    }

}
