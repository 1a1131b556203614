/*
 * Label control that carries no data, so one shared Instance is created in the static constructor.
 */
namespace Codabix.NodeConfiguration.ContextMenu
{
    public sealed class CodabixContextMenuWizardUILabelControl : CodabixContextMenuWizardUIControl
    {
        public static readonly CodabixContextMenuWizardUILabelControl Instance;

        static CodabixContextMenuWizardUILabelControl()
        {
            Instance = new CodabixContextMenuWizardUILabelControl();
        }
    }
}
