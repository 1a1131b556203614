/*
 * Event arguments that carry the node whose context menu changed, plus a bit-flag test for
 * inheritance filters.
 */
using System;

namespace Codabix.NodeConfiguration.ContextMenu;

public class CodabixNodeContextMenuChangedEventArgs : EventArgs
{
    internal CodabixNodeContextMenuChangedEventArgs(ICodabixNode node)
    {
        Node = node;
    }
    
    public ICodabixNode Node { get; }
}


public static class EnumExtensions
{
    /// <summary>
    /// True only when every bit of flag is also set in value; a flag of zero is always reported as
    /// set.
    /// </summary>
    public static bool IsSet(this CodabixContextMenuActionInheritanceFilter value, CodabixContextMenuActionInheritanceFilter flag) => (value & flag) == flag;
}
