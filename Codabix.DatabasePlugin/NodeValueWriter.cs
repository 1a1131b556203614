/*
 * A link that holds a Codabix node and a string value, both fixed at construction.
 */
using Codabix;

internal sealed partial class NodeValueWriter(ICodabixNode node, string value) : NodeLinkBase
{
	private readonly ICodabixNode _node = node;
	private readonly string _value = value;
}
