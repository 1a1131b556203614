namespace Codabix.NodeConfiguration.ContextMenu
{
    /// <summary>
    /// The control of a <see cref="CodabixContextMenuWizardUIEntry"/>: label, textbox, checkbox, combobox or file upload.
    /// </summary>
    public abstract class CodabixContextMenuWizardUIControl
    {
    }
}
