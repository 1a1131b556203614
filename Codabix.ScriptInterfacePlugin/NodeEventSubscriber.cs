using System;
using System.Collections.Generic;
using Codabix;

/// <summary>
/// The script's node event listeners: attaches to a node's ValueChanged, PropertyChanged and ChildrenChanged events and
/// calls the script's listeners (in the session); detaches when the last listener is removed or the script stops.
/// </summary>
internal sealed class NodeEventSubscriber
{
    private readonly ScriptRuntime runtime;

    private readonly List<Action> detachActions = new();

    public NodeEventSubscriber(ScriptRuntime runtime)
    {
        this.runtime = runtime;
    }

    public Action AttachValueChanged(ICodabixNode node, Action<CodabixNodeValueChangedEventArgs> handler)
    {
        Codabix.EventHandler<ICodabixNode, CodabixNodeValueChangedEventArgs> listener = (sender, e) => handler(e);
        node.ValueChanged += listener;
        return Track(() => node.ValueChanged -= listener);
    }

    public Action AttachPropertyChanged(ICodabixNode node, Action<CodabixNodePropertyChangedEventArgs> handler)
    {
        Codabix.EventHandler<ICodabixNode, CodabixNodePropertyChangedEventArgs> listener = (sender, e) => handler(e);
        node.PropertyChanged += listener;
        return Track(() => node.PropertyChanged -= listener);
    }

    public Action AttachChildrenChanged(ICodabixNode node, Action<CodabixNodeChildrenChangedEventArgs> handler)
    {
        Codabix.EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs> listener = (sender, e) => handler(e);
        node.ChildrenChanged += listener;
        return Track(() => node.ChildrenChanged -= listener);
    }

    private Action Track(Action detach)
    {
        bool detached = false;
        Action once = () =>
        {
            if (!detached)
            {
                detached = true;
                detach();
            }
        };
        lock (detachActions)
        {
            detachActions.Add(once);
        }
        return once;
    }

    /// <summary>The script stops: every listener is detached.</summary>
    public void DetachAll()
    {
        Action[] actions;
        lock (detachActions)
        {
            actions = detachActions.ToArray();
            detachActions.Clear();
        }
        foreach (Action action in actions)
        {
            action();
        }
    }
}
