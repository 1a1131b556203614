using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Codabix
{

    /// <summary>
    /// <c><see cref="CodabixNodeChangeCompletedEventArgs"/></c> contains data related to the <c><see cref="ICodabixNodeLock.ChangeCompleted"/></c> event.
    /// </summary>
    public class CodabixNodeChangeCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Hidden from the debugger so each value shows once, through the matching public property
        /// below.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixNodeLock _nodeLock;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyList<CodabixNodeChange> _changes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _applyChanges;

        /// <summary>
        /// Initializes a new instance of the <c><see cref="CodabixNodeChangeCompletedEventArgs"/></c> class.
        /// </summary>
        /// <param name="nodeLock">The <c><see cref="ICodabixNodeLock"/></c>.</param>
        /// <param name="changes">All changes done by the lock's owner.</param>
        /// <param name="applyChanges">Set to <c>true</c> to apply changes, preventing them from triggering unexpected events.</param>
        public CodabixNodeChangeCompletedEventArgs( ICodabixNodeLock nodeLock, IReadOnlyList<CodabixNodeChange> changes, bool applyChanges )
        {
            _nodeLock = nodeLock;
            // The list is kept by reference, without a copy or null check, so handlers see
            // whatever the caller's list holds and may get null.
            _changes = changes;
            // Stored unchanged; this type only carries the flag and does not act on it.
            _applyChanges = applyChanges;
        }

        /// <summary>
        /// Gets the <c><see cref="ICodabixNodeLock"/></c>.
        /// </summary>
        public ICodabixNodeLock NodeLock => _nodeLock;

        /// <summary>
        /// Gets all changes done by the lock's owner.
        /// </summary>
        public IReadOnlyList<CodabixNodeChange> Changes => _changes;

        /// <summary>
        /// Gets whether all changes should be applied.
        /// </summary>
        public bool ApplyChanges => _applyChanges;
    }

}
