/*
 * Menu action titled "Generate Configuration" that returns a new import wizard built from the
 * stored node service and channel.
 */
using Codabix;
using Codabix.NodeConfiguration.ContextMenu;
using System.Threading.Tasks;

internal sealed class ImportNodesAction : CodabixContextMenuAction
{
    private readonly ICodabixNodeService _Service;
    private readonly SinumerikChannel _SinumerikChannel;


    public ImportNodesAction(ICodabixNodeService service, SinumerikChannel sinumerikChannel) : base("Generate Configuration")
    {
        _Service = service;
        _SinumerikChannel = sinumerikChannel;
    }


    public override Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node)
    {
        // The clicked node is not used. The wizard always targets the channel's own Variables
        // node.
        return Task.FromResult<CodabixContextMenuResult>(new ImportWizard(_Service, _SinumerikChannel));
    }
}
