/*
 * Column that maps a CSV position and name to a node, with an optional time value kind and time
 * format.
 */
using Codabix;

using Lorvirix;

internal sealed partial class NodeChannelSettings : ColumnBase
{
    private ICodabixNode _node;
    private TimeValueKind? _timeValueKind;
    private string? _timeFormat;

    public NodeChannelSettings(int index, string name, ICodabixNode node, TimeValueKind? timeValueKind, string? timeFormat)
        : base(index, name)
    {
        // The node is required, while the index and name are handled by the base column.
        Guard.DenyNull(node, nameof(node));

        _node = node;
        _timeValueKind = timeValueKind;
        _timeFormat = timeFormat;
    }
}
