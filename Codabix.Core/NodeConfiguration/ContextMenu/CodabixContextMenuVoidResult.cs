/*
 * Result of an action that returns no data. RefreshTable, false by default, asks for the table to
 * be refreshed.
 */
using System.Diagnostics;

namespace Codabix.NodeConfiguration.ContextMenu
{
    public sealed class CodabixContextMenuVoidResult : CodabixContextMenuResult
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool refreshTable;

        public bool RefreshTable => refreshTable;

        public CodabixContextMenuVoidResult(bool refreshTable = false)
        {
            this.refreshTable = refreshTable;
        }
    }
}
