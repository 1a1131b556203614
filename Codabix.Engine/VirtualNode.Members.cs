/// <summary>
/// The node of the tree a virtual node (a node reached through virtual links) stands for.
/// </summary>
internal sealed partial class VirtualNode
{
    internal TreeNode SourceNode => _sourceNode;
}
