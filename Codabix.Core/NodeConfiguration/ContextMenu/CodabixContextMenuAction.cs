/*
 * Base class for a context-menu action. Each instance gets a fresh Guid at construction, so two
 * actions with equal display names and filters still have different Guids. Subclasses implement
 * HandleActionAsync, which receives the node the action is run on and returns one of the result
 * types.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Lorvirix;

namespace Codabix.NodeConfiguration.ContextMenu
{
    public abstract class CodabixContextMenuAction
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Guid guid;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string displayName;

        /// <summary>
        /// Optional, and null when the constructor is called without one.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixContextMenuActionInheritanceFilter? filter;

        public Guid Guid => guid;

        public string DisplayName => displayName;

        public CodabixContextMenuActionInheritanceFilter? Filter => filter;

        public CodabixContextMenuAction(string displayName, CodabixContextMenuActionInheritanceFilter? filter = null)
        {
            Guard.DenyNull(displayName, nameof(displayName));
            this.guid = Guid.NewGuid();
            this.displayName = displayName;
            this.filter = filter;
        }

        public abstract Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node);
    }
}
