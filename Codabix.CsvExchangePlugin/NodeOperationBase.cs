/*
 * Abstract base for node operations that keeps a list of file actions and a triggered event
 * handler; derived types implement execution under a node lock.
 */
using System;
using System.Collections.Generic;

using Codabix;

internal abstract partial class NodeOperationBase
{
    private readonly List<(FileServerSyncAction syncAction, ICodabixNode actionNode, object? actionValue)> _triggers;
    private Codabix.EventHandler<NodeOperationBase, EventArgs>? _triggered;

    public abstract void Execute(ICodabixNodeLock nodeLock);

    /// <summary>
    /// This overload can hand back a continuation for the caller to run afterwards, or null.
    /// </summary>
    public abstract void Execute(ICodabixNodeLock nodeLock, out Action? continuation);

    public NodeOperationBase(List<(FileServerSyncAction syncAction, ICodabixNode actionNode, object? actionValue)> fileActions)
    {
        // The list is kept by reference, so later changes to it are seen here.
        _triggers = fileActions;
    }
}
