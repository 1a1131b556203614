/*
 * Textbox control that carries no data, so one shared Instance is created in the static
 * constructor.
 */
namespace Codabix.NodeConfiguration.ContextMenu
{
    public sealed class CodabixContextMenuWizardUITextboxControl : CodabixContextMenuWizardUIControl
    {
        public static readonly CodabixContextMenuWizardUITextboxControl Instance;

        static CodabixContextMenuWizardUITextboxControl()
        {
            Instance = new CodabixContextMenuWizardUITextboxControl();
        }
    }
}
