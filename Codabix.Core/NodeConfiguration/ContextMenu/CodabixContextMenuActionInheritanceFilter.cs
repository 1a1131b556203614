using System;

namespace Codabix.NodeConfiguration.ContextMenu
{
    /// <summary>
    /// Provides filter strategies for actions that determines if an action can be inherited or not.
    /// </summary>
    [Flags]
    public enum CodabixContextMenuActionInheritanceFilter
    {
        /// <summary>
        /// Signals that a folder node may inherit actions from its parent node.
        /// </summary>
        FolderNodes = 1 << 0,

        /// <summary>
        /// Signals that a directory node may inherit actions from its parent node.
        /// </summary>
        DirectoryNodes = 1 << 1,

        /// <summary>
        /// Signals that a method node may inherit actions from its parent node.
        /// </summary>
        MethodNodes = 1 << 2,

        /// <summary>
        /// Signals that a file node may inherit actions from its parent node.
        /// </summary>
        FileNodes = 1 << 3,

        /// <summary>
        /// Signals that a value node may inherit actions from its parent node.
        /// </summary>
        ValueNodes = 1 << 4,

        /// <summary>
        /// Signals that a folder-like node may inherit actions from its parent node.
        /// </summary>
        FolderLikeNodes = FolderNodes | DirectoryNodes,

        /// <summary>
        /// Signals that a none folder-like node may inherit actions from its parent node.
        /// </summary>
        NonFolderLikeNodes = (MethodNodes | FileNodes | ValueNodes),

        /// <summary>
        /// Signals that any node may inherit actions from its parent node.
        /// </summary>
        AllNodes = (FolderLikeNodes | NonFolderLikeNodes),

        /// <summary>
        /// Same as <see cref="AllNodes"/>.
        /// </summary>
        All = AllNodes,

        /// <summary>
        /// Same as <see cref="AllNodes"/>: the action applies to the node and every node of its subtree.
        /// </summary>
        NodeAndSubtree = AllNodes
    }
}
