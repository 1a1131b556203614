using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Codabix
{

    /// <summary>
    /// <c><see cref="CodabixNodeChildrenChangedEventArgs"/></c> contains data related to the <c><see cref="CodabixNodeProperty.Children"/></c> event of the
    /// <c><see cref="ICodabixNodeLock.ChildrenChanged"/></c> event. It contains information about added, removed and moved [child nodes](<see cref="ICodabixNode"/>).
    /// </summary>
    public class CodabixNodeChildrenChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Backing fields are hidden from the debugger so only the public properties are listed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixNodeLock _nodeLock;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyList<ICodabixNode> _added;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyList<ICodabixNode> _removed;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyList<ICodabixNode> _moved;
        /// <summary>
        /// The constructor defaults this to 0, so callers that report only added or removed
        /// children leave it at 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int _moveDirection;

        /// <summary>
        /// Initializes a new instance of the <c><see cref="CodabixNodeChildrenChangedEventArgs"/></c> class.
        /// </summary>
        /// <param name="nodeLock">The <c><see cref="ICodabixNodeLock"/></c>.</param>
        /// <param name="added">The added nodes.</param>
        /// <param name="removed">The removed nodes.</param>
        /// <param name="moved">The moved nodes.</param>
        /// <param name="moveDirection">Indicates if and how the specified nodes were moved.</param>
        public CodabixNodeChildrenChangedEventArgs( ICodabixNodeLock nodeLock,
            IReadOnlyList<ICodabixNode> added, IReadOnlyList<ICodabixNode> removed, IReadOnlyList<ICodabixNode> moved, int moveDirection = 0 )
        {
            // No argument is validated, and the lists are kept by reference, not copied. If a
            // caller later changes a list behind one of these read-only views, handlers see the
            // changed contents. Any of the lists may be null if passed so.
            _nodeLock = nodeLock;
            _added = added;
            _removed = removed;
            _moved = moved;
            _moveDirection = moveDirection;
        }

        /// <summary>
        /// Gets the <c><see cref="ICodabixNodeLock"/></c>.
        /// </summary>
        public ICodabixNodeLock NodeLock => _nodeLock;

        /// <summary>
        /// Gets all added nodes.
        /// </summary>
        public IReadOnlyList<ICodabixNode> Added => _added;

        /// <summary>
        /// Gets all removed nodes.
        /// </summary>
        public IReadOnlyList<ICodabixNode> Removed => _removed;

        /// <summary>
        /// Gets all moved nodes.
        /// </summary>
        public IReadOnlyList<ICodabixNode> Moved => _moved;

        /// <summary>
        /// Gets whether children have been moved and the direction they have been moved to.
        /// </summary>
        public int MoveDirection => _moveDirection;
    }

}
