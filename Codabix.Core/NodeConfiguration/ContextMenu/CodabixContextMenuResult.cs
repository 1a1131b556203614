namespace Codabix.NodeConfiguration.ContextMenu
{
    /// <summary>
    /// The result of a context menu action: a <see cref="CodabixContextMenuVoidResult"/>, a
    /// <see cref="CodabixContextMenuDownloadResult"/> or a <see cref="CodabixContextMenuWizardResult"/>.
    /// </summary>
    public abstract class CodabixContextMenuResult
    {
    }
}
