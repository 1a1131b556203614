using System;
using System.Linq;
using Codabix;
using Jurassic;
using Jurassic.Library;

/// <summary>
/// codabix.history.readValuesAsync(path[, start[, end[, count]]]): the stored history values of a node (path or node
/// object), newest first, as { value, timestamp } objects.
/// </summary>
internal sealed class NodeHistoryObject : ObjectInstance
{
    private readonly ScriptRuntime runtime;

    public NodeHistoryObject(ScriptRuntime runtime)
        : base(runtime.GetEngineObject().GetObjectPrototype())
    {
        this.runtime = runtime;
        runtime.DefineMember(this, "readValuesAsync", ReadValues, 4);
    }

    private object ReadValues(object thisObject, object[] arguments)
    {
        ICodabixNode node = runtime.GetNodeObject().ResolveNode(arguments.Length > 0 ? arguments[0] : Undefined.Value, true);
        DateTime? start = arguments.Length > 1 ? ToDate(arguments[1]) : null;
        DateTime? end = arguments.Length > 2 ? ToDate(arguments[2]) : null;
        int? count = arguments.Length > 3 && arguments[3] is not Undefined and not Null ? TypeConverter.ToInt32(arguments[3]) : null;
        ICodabixNodeService nodeService = runtime.GetSession().GetServiceHost().GetNodeService();
        return runtime.CreatePromise(() => System.Threading.Tasks.Task.Run(() => nodeService.ReadNodeHistoryValues(node, start, end, count).ToList()), values =>
        {
            ArrayInstance array = Engine.Array.New();
            foreach (CodabixStoredNodeValue value in values)
            {
                array.Push(runtime.GetNodeObject().ToScriptValue(value));
            }
            return array;
        });
    }

    private static DateTime? ToDate(object value)
    {
        return value switch
        {
            DateInstance date => date.Value.ToUniversalTime(),
            Undefined or Null => null,
            _ => DateTime.Parse(TypeConverter.ToString(value), System.Globalization.CultureInfo.InvariantCulture).ToUniversalTime(),
        };
    }
}
