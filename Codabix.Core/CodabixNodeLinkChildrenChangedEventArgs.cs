using System.Collections.Generic;
using System.Diagnostics;

namespace Codabix
{
    /// <summary>
    /// <c><see cref="CodabixNodeLinkChildrenChangedEventArgs"/></c> contains data related to the <c><see cref="CodabixNodeProperty.Children"/></c> event of the
    /// <c><see cref="ICodabixNodeLock.ChildrenChanged"/></c> event. It contains information about added, removed and moved [child nodes](<see cref="ICodabixNode"/>).
    /// </summary>
    public class CodabixNodeLinkChildrenChangedEventArgs : CodabixNodeChildrenChangedEventArgs
    {
        /// <summary>
        /// Adds the old and new node to the children-change data. Added, removed, moved and
        /// moveDirection go to the base unchanged, and moveDirection defaults to 0 as there.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixNode _oldNode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixNode _newNode;

        /// <summary>
        /// Initializes a new instance of the <c><see cref="CodabixNodeLinkChildrenChangedEventArgs"/></c> class.
        /// </summary>
        /// <param name="nodeLock">The <c><see cref="ICodabixNodeLock"/></c>.</param>
        /// <param name="oldNode">The old <c><see cref="ICodabixNode"/></c>.</param>
        /// <param name="newNode">The new <c><see cref="ICodabixNode"/></c>.</param>
        /// <param name="added">The added nodes.</param>
        /// <param name="removed">The removed nodes.</param>
        /// <param name="moved">The moved nodes.</param>
        /// <param name="moveDirection">Indicates if and how the specified nodes were moved.</param>
        public CodabixNodeLinkChildrenChangedEventArgs( ICodabixNodeLock nodeLock, ICodabixNode oldNode, ICodabixNode newNode,
            IReadOnlyList<ICodabixNode> added, IReadOnlyList<ICodabixNode> removed, IReadOnlyList<ICodabixNode> moved, int moveDirection = 0 )
            : base( nodeLock, added, removed, moved, moveDirection )
        {
            // Both nodes are stored without null checks, and nothing here requires them to differ.
            _oldNode = oldNode;
            _newNode = newNode;
        }

        /// <summary>
        /// Gets the old <c><see cref="ICodabixNode"/></c>.
        /// </summary>
        public ICodabixNode OldNode => _oldNode;

        /// <summary>
        /// Gets the new <c><see cref="ICodabixNode"/></c>.
        /// </summary>
        public ICodabixNode NewNode => _newNode;
    }

}
