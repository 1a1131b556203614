/*
 * Wizard control showing a checkbox whose initial state is fixed at construction and cannot change
 * afterwards.
 */
using System.Diagnostics;

namespace Codabix.NodeConfiguration.ContextMenu
{
    public sealed class CodabixContextMenuWizardUICheckboxControl : CodabixContextMenuWizardUIControl
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool @checked;

        public bool Checked => @checked;

        public CodabixContextMenuWizardUICheckboxControl(bool @checked)
        {
            this.@checked = @checked;
        }
    }
}
