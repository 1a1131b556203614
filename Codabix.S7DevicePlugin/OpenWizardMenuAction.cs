/*
 * Adds a "Configure" entry to the node tree's context menu. Choosing it opens an S7ImportWizard
 * built from the node service and channel captured at construction, and the wizard does the
 * import.
 */
using System.Threading.Tasks;
using Codabix.NodeConfiguration.ContextMenu;


namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// Контекстное меню дерева узлов, отображающее мастер 
    /// </summary>
    internal sealed class OpenWizardMenuAction : CodabixContextMenuAction
    {
        private readonly ICodabixNodeService editService;
        private readonly S7DeviceChannel channel;

        public OpenWizardMenuAction(ICodabixNodeService editService, S7DeviceChannel channel)
            : base("Configure")
        {
            this.editService = editService;
            this.channel = channel;
        }

        /// <summary>
        /// The clicked node is not used, and the wizard is returned as an already completed task,
        /// so nothing is awaited before it is shown.
        /// </summary>
        public override Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node)
        {
            ICodabixNodeService submittingEditService = this.editService;
            OpenWizardMenuAction instance = this;
            return Task.FromResult((CodabixContextMenuResult)new S7ImportWizard(submittingEditService, instance.channel));
        }
    }
}
