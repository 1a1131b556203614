using Codabix;

internal sealed partial class NodeValueWriter(ICodabixNode node, string dbConnectionName) : NodeLinkBase
{
	private readonly ICodabixNode _node = node;
	private readonly string _dbConnectionName = dbConnectionName;
}
