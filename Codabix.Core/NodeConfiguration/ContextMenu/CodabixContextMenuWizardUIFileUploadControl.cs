/*
 * Wizard control for uploading a file. An optional accept filter restricts the files offered, and
 * the filter may be null.
 */
using System.Diagnostics;

namespace Codabix.NodeConfiguration.ContextMenu
{
    public class CodabixContextMenuWizardUIFileUploadControl : CodabixContextMenuWizardUIControl
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? acceptFilter;

        public string? AcceptFilter => acceptFilter;

        public CodabixContextMenuWizardUIFileUploadControl(string? acceptFilter)
        {
            this.acceptFilter = acceptFilter;
        }
    }
}
