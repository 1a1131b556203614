using System;
using Codabix;
using Jurassic;
using Jurassic.Library;

// The NodeValue constructor: new NodeValue(value[, status[, timestamp]]) (status "Good", "Bad", "Unknown" or a
// { statusCode, statusText } object; the timestamp a Date, now by default); NodeValue.convert(value[, status]) makes one
// of a plain value or a { value, timestamp } object. A NodeValue shows value, status, hasValue, statusText and toString(),
// and is written to nodes as it is (codabix.writeNodeValueAsync).
internal sealed partial class ValueConverterFunction
{
	private object ConvertValue(object first, object second, object third, object thisObject)
	{
		var status = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null);
		if (second is ObjectInstance statusObject)
		{
			status = new CodabixNodeValueStatus(ToStatusCode(statusObject["statusCode"]), statusObject["statusText"] is Undefined or Null ? null : TypeConverter.ToString(statusObject["statusText"]));
		}
		else if (second is not Undefined and not Null)
		{
			status = new CodabixNodeValueStatus(ToStatusCode(second), null);
		}
		DateTime timestamp = third is DateInstance date ? date.Value.ToUniversalTime() : DateTime.UtcNow;
		var nodeValue = new CodabixNodeValue(NodeScriptObject2.ToClrObject(first), null, status, timestamp);
		return CreateResult(() => new NodeTypeFactory.ValueContext(nodeValue, null, null), thisObject is ObjectInstance ? thisObject : null);
	}

	private object ConvertValue(object thisObject, object[] arguments)
	{
		new ArgumentList(arguments).TakeAll(out object value, out object status, out _);
		if (value is IResultSource<NodeTypeFactory.ValueContext>)
		{
			return value;
		}
		CodabixNodeValue nodeValue = nodeObject.ToNodeValue(value);
		return ConvertValue(nodeValue.Value, status, nodeObject.ToScriptObject(nodeValue.Timestamp), Undefined.Value);
	}

	private static CodabixNodeValueStatusCode ToStatusCode(object value) =>
		value is string or ConcatenatedString ? Enum.Parse<CodabixNodeValueStatusCode>(value.ToString(), true) : (CodabixNodeValueStatusCode)TypeConverter.ToInt32(value);
}

internal sealed partial class NodeTypeFactory
{
	private object GetValue(ValueContext context) => owner.ToScriptObject(context.GetNodeValue().Value);

	private object Execute(ValueContext context) => context.GetNodeValue().Status.StatusCode.ToString();

	private object GetFlag(ValueContext context) => context.GetNodeValue().Value != null;

	private object GetState(ValueContext context) => (object)context.GetNodeValue().Status.StatusText ?? Null.Value;

	private object Execute(ValueContext context, object[] arguments) => TypeConverter.ToString(GetValue(context)) + " (" + Execute(context) + ")";

	public readonly partial struct ValueContext
	{
		public CodabixNodeValue GetNodeValue() => nodeValue;
	}
}

internal partial struct ArgumentList
{
	public void TakeAll(out object first, out object second, out object third)
	{
		first = arguments.Length > 0 ? arguments[0] : Undefined.Value;
		second = arguments.Length > 1 ? arguments[1] : Undefined.Value;
		third = arguments.Length > 2 ? arguments[2] : Undefined.Value;
	}
}
