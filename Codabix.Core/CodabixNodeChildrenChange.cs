using System.Collections.Generic;
using System.Diagnostics;

namespace Codabix
{

    /// <summary>
    /// Represents a node change that affected children of a node.
    /// </summary>
    public class CodabixNodeChildrenChange : CodabixNodeChange
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyList<ICodabixNode> _moved;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int _moveDirection;

        /// <summary>
        /// Initializes a new instance of the <c><see cref="CodabixNodeChildrenChange"/></c> class.
        /// </summary>
        /// <param name="node">The affected <c><see cref="ICodabixNode"/></c>.</param>
        /// <param name="moved">The moved nodes.</param>
        /// <param name="moveDirection">Indicates if and how the specified nodes were moved.</param>
        public CodabixNodeChildrenChange( ICodabixNode node, IReadOnlyList<ICodabixNode> moved, int moveDirection )
            : base( node, CodabixNodeChangeType.ChildrenChanged )
        {
            // The base call always fixes the change type to ChildrenChanged; the moved list is
            // kept by reference without a null check.
            _moved = moved;
            // Any int is accepted; no range is enforced here, so the value is passed on exactly as
            // given.
            _moveDirection = moveDirection;
        }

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
