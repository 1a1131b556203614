using System;
using System.Collections.Generic;
using Codabix;
using Codabix.NodeConfiguration;
using Codabix.NodeConfiguration.ContextMenu;
using Jurassic;
using Jurassic.Library;

// node.contextMenu.addAction(name, handler): the node's context menu gets an action that runs handler(node); the
// action ends when the handler (or the promise it returns) ends. node.contextMenu.removeActions() removes the script's
// actions of the node.
internal sealed partial class ContextMenuPrototype
{
    private readonly Dictionary<ICodabixNode, List<EventSubscription>> actions = new();

    private object AddAction(object thisObject, object[] arguments)
    {
        if (thisObject is not IResultSource<NodeScriptObject.CallbackRegistry> nodeObject)
        {
            throw new JavaScriptException(ErrorType.TypeError, StringLookup.Get(2120462576));
        }
        string name = TypeConverter.ToString(arguments.Length > 0 ? arguments[0] : Undefined.Value);
        if (arguments.Length < 2 || arguments[1] is not FunctionInstance handler)
        {
            throw new JavaScriptException(ErrorType.TypeError, "addAction(name, handler) needs a function.");
        }
        ICodabixNode node = nodeObject.Value.GetNode();
        ICodabixNodeService nodeService = runtime.GetSession().GetServiceHost().GetNodeService();
        ContextMenuActionHandler action = null;
        EventSubscription subscription = EventSubscription.Create(runtime, handler, null, () => node.UnregisterContextMenuAction(nodeService, action), true);
        action = ContextMenuActionHandler.Create(subscription, handler, name);
        node.RegisterContextMenuAction(nodeService, action);
        if (!actions.TryGetValue(node, out var list))
        {
            actions.Add(node, list = new List<EventSubscription>());
        }
        list.Add(subscription);
        return Undefined.Value;
    }

    private object RemoveActions(object thisObject, object[] arguments)
    {
        if (thisObject is IResultSource<NodeScriptObject.CallbackRegistry> nodeObject && actions.Remove(nodeObject.Value.GetNode(), out var list))
        {
            foreach (EventSubscription subscription in list)
            {
                subscription.Release();
            }
        }
        return Undefined.Value;
    }
}

internal sealed partial class ContextMenuActionHandler
{
    public static ContextMenuActionHandler Create(EventSubscription subscription, ObjectInstance handler, string name) =>
        new ContextMenuActionHandler(subscription, handler, name, null);

    private sealed partial class ActionState
    {
        /// <summary>Calls the handler with the node.</summary>
        internal object Execute(FunctionInstance function, object[] arguments)
        {
            NodeScriptObject2 owner = Host.GetNodeObject();
            object result;
            try
            {
                result = function.Call(owner.Engine.Global, owner.GetNodeObject(Node));
            }
            catch (Exception ex)
            {
                Error = ex;
                Complete();
                throw;
            }
            NodeScriptObject.WhenSettled(owner.Engine, result, value =>
            {
                Result = new CodabixContextMenuVoidResult(true);
                Complete();
            }, error =>
            {
                Error = error;
                Complete();
            });
            return result;
        }

        internal void Complete()
        {
            Function?.Release();
            if (Error != null)
            {
                Completion.TrySetException(Error);
            }
            else
            {
                Completion.TrySetResult(Result ?? new CodabixContextMenuVoidResult(false));
            }
        }
    }
}
