using System;
using System.Collections.Generic;
using System.Globalization;
using Codabix;

internal abstract partial class NodeOperationBase
{
    /// <summary>
    /// Occurs when the trigger fires.
    /// </summary>
    public event Codabix.EventHandler<NodeOperationBase, EventArgs>? Triggered
    {
        add => _triggered += value;
        remove => _triggered -= value;
    }

    protected void OnTriggered(EventArgs e) => _triggered?.Invoke(this, e);

    /// <summary>
    /// Writes the values of the trigger's actions of the given time to their nodes.
    /// </summary>
    public void RunActions(ICodabixNodeLock nodeLock, FileServerSyncAction time)
    {
        var values = new List<CodabixWriteNodeValueTuple>();
        foreach (var (syncAction, actionNode, actionValue) in _triggers)
        {
            if (syncAction == time)
            {
                // an action's node child is a link to the node it writes
                var node = actionNode.VirtualLinkDestination ?? actionNode;
                values.Add(new CodabixWriteNodeValueTuple(node, new CodabixNodeValue(CodabixConvert.ChangeType(actionValue, node.ValueType, CultureInfo.InvariantCulture))));
            }
        }

        if (values.Count > 0)
        {
            nodeLock.WriteNodeValues(values);
        }
    }
}

internal abstract partial class NodeBoundOperation
{
    /// <summary>
    /// The node the trigger watches (its node child is a link to it).
    /// </summary>
    protected ICodabixNode Node => _node.VirtualLinkDestination ?? _node;
}

/// <summary>
/// Fires when the value of its node changes (Execute subscribes the node, Execute with a continuation unsubscribes it).
/// </summary>
internal partial class NodeSubscriber
{
    public NodeSubscriber(ICodabixNode node, List<(CsvExchangeActionTime Time, ICodabixNode Node, object Value)> actions)
        : base(node, actions!)
    {
    }

    public override void Execute(ICodabixNodeLock nodeLock)
    {
        Node.ValueChanged += OnNodeValueChanged;
        subscription = nodeLock.SubscribeNodes(new[] { Node });
    }

    public override void Execute(ICodabixNodeLock nodeLock, out Action? continuation)
    {
        Node.ValueChanged -= OnNodeValueChanged;
        if (subscription != null)
        {
            nodeLock.UnsubscribeNodes(subscription);
            subscription = null;
        }

        continuation = null;
    }

    private void OnNodeValueChanged(ICodabixNode sender, CodabixNodeValueChangedEventArgs e)
    {
        if (e.IsValueChanged && Matches(e.NewValue))
        {
            OnTriggered(EventArgs.Empty);
        }
    }

    protected virtual bool Matches(CodabixNodeValue? value) => true;
}

/// <summary>
/// Fires when the value of its node becomes the command value (once, until the node has another value).
/// </summary>
internal sealed partial class ValueMatchTrigger
{
    protected override bool Matches(CodabixNodeValue? value)
    {
        bool isMatch = string.Equals(Convert.ToString(value?.Value, CultureInfo.InvariantCulture), Subject, StringComparison.Ordinal);
        bool fire = isMatch && !matched;
        matched = isMatch;
        return fire;
    }
}

/// <summary>
/// Fires every interval (Execute starts the timer task, Execute with a continuation stops it; the continuation waits for
/// the task once the caller has left the node lock).
/// </summary>
internal sealed partial class LockedNodeWatcher
{
    public override void Execute(ICodabixNodeLock nodeLock)
    {
        _queueSignal = new SemaphoreSlim(0);
        _produceTask = Task.Run(ProduceAsync);
    }

    public override void Execute(ICodabixNodeLock nodeLock, out Action? continuation)
    {
        var task = _produceTask;
        _queueSignal?.Release();
        continuation = task == null ? null : () => task.Wait();
    }
}
