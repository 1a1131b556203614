using System;
using Codabix;
using Jurassic;
using Jurassic.Library;

// Nodes and values between the script and the node tree.
internal sealed partial class NodeScriptObject2
{
    /// <summary>The node lock of this thread (calls into the script hold it).</summary>
    public ICodabixNodeLock GetCurrentLock()
    {
        return runtime.GetSession().GetServiceHost().GetNodeService().CurrentNodeLock
            ?? throw new InvalidOperationException("The node tree is not locked.");
    }

    /// <summary>The node a script names: a node object, a path or an identifier ("/Nodes/...", a number, a GUID).</summary>
    public ICodabixNode ResolveNode(object value, bool throwIfNotFound)
    {
        if (value is IResultSource<NodeScriptObject.CallbackRegistry> nodeObject)
        {
            return nodeObject.Value.GetNode();
        }
        if (value is Undefined or Null)
        {
            throw new JavaScriptException(ErrorType.TypeError, "A node, path or identifier is required.");
        }
        string text = TypeConverter.ToString(value);
        ICodabixNode node = GetCurrentLock().FindNode(text.Contains('/') ? new CodabixNodeQueryIdentifier(new CodabixNodePath(text)) : CodabixNodeQueryIdentifier.Parse(text));
        if (node == null && throwIfNotFound)
        {
            throw new JavaScriptException(ErrorType.Error, "The node '" + text + "' does not exist.");
        }
        return node;
    }

    /// <summary>A node value as the script sees it: { value, timestamp, status, statusText }.</summary>
    public object ToScriptValue(CodabixNodeValue value)
    {
        if (value == null)
        {
            return Null.Value;
        }
        ObjectInstance result = Engine.Object.Construct();
        result["value"] = ToScriptObject(value.Value);
        result["timestamp"] = Engine.Date.Construct(new DateTimeOffset(DateTime.SpecifyKind(value.Timestamp, DateTimeKind.Utc)).ToUnixTimeMilliseconds());
        result["status"] = value.Status.StatusCode.ToString();
        result["statusText"] = (object)value.Status.StatusText ?? Null.Value;
        return result;
    }

    /// <summary>A C# value as a script value (numbers are doubles, dates are Date objects).</summary>
    public object ToScriptObject(object value)
    {
        switch (value)
        {
            case null:
                return Null.Value;
            case string or bool or double:
                return value;
            case DateTime dateTime:
                return Engine.Date.Construct(new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)).ToUnixTimeMilliseconds());
            case IConvertible convertible when value is sbyte or byte or short or ushort or int or uint or long or ulong or float or decimal:
                return convertible.ToDouble(System.Globalization.CultureInfo.InvariantCulture);
            case CodabixBlob blob:
                return blobConstructor.Wrap(blob);
            case CodabixObject structValue:
                return WrapObject(structValue);
            case System.Collections.IEnumerable array when value is Array or ICodabixArray:
                ArrayInstance items = Engine.Array.New();
                foreach (object item in array)
                {
                    items.Push(ToScriptObject(item));
                }
                return items;
            default:
                return value.ToString();
        }
    }

    /// <summary>A script value as a node value (a NodeValue, a { value, timestamp } object or a plain value).</summary>
    public CodabixNodeValue ToNodeValue(object value)
    {
        if (value is IResultSource<NodeTypeFactory.ValueContext> nodeValue)
        {
            return nodeValue.Value.GetNodeValue();
        }
        if (value is ObjectInstance instance && instance is not ArrayInstance && instance is not DateInstance && instance.HasProperty("value"))
        {
            object timestamp = instance["timestamp"];
            DateTime time = timestamp is DateInstance date ? date.Value.ToUniversalTime() : DateTime.UtcNow;
            return new CodabixNodeValue(ToClrObject(instance["value"]), time);
        }
        return new CodabixNodeValue(ToClrObject(value), DateTime.UtcNow);
    }

    public static object ToClrObject(object value)
    {
        return value switch
        {
            Undefined or Null => null,
            int number => (double)number,
            ConcatenatedString text => text.ToString(),
            DateInstance date => date.Value.ToUniversalTime(),
            IResultSource<BlobPrototype.BlobHandle> blob => blob.Value.GetBlob(),
            IResultSource<ScriptHostObject.ObjectWrapper> structValue => structValue.Value.GetObject(),
            ArrayInstance array => ToClrArray(array),
            _ => value,
        };
    }

    private static object[] ToClrArray(ArrayInstance array)
    {
        object[] result = new object[array.Length];
        for (uint i = 0; i < array.Length; i++)
        {
            result[i] = ToClrObject(array[i]);
        }
        return result;
    }
}
