/*
 * Context-menu result for a wizard step, giving a title and UI entries to show.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Codabix.NodeConfiguration.ContextMenu
{
    public abstract class CodabixContextMenuWizardResult : CodabixContextMenuResult
    {
        public abstract string WizardTitle { get; }

        public abstract IEnumerable<CodabixContextMenuWizardUIEntry> UIEntries { get; }

        /// <summary>
        /// Takes the entered UI values. Since this class derives from CodabixContextMenuResult, the
        /// returned result may be another wizard step.
        /// </summary>
        public abstract ValueTask<CodabixContextMenuResult> ContinueWizardAsync(IReadOnlyList<object> uiValues);
    }
}
