/*
 * Script function over node value contexts. A call unpacks three arguments and forwards them, with
 * the receiver, to ConvertValue, which the constructor also attaches as a static method with
 * declared length 2. StatusInfo holds an optional status code, text and timestamp plus a payload;
 * NodeValueContext links a node value to a script object and this function.
 */
using System;
using System.Diagnostics;
using Codabix;
using Jurassic;
using Jurassic.Library;

internal sealed partial class ValueConverterFunction : GenericNativeFunction<NodeTypeFactory.ValueContext>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly NodeScriptObject2 nodeObject;

	public ValueConverterFunction(NodeScriptObject2 nodeObject, NodeTypeFactory factory)
		: base(nodeObject.GetRuntime(), null, factory, StringLookup.GetString(2120455177), 3)
	{
		this.nodeObject = nodeObject;
		engine.DefineFunction(this, StringLookup.GetString(2120466138), new Func<object, object[], object>(ConvertValue), 2, false, null);
	}

	protected override object CallLateBoundCore(object thisObject, params object[] arguments)
	{
		ArgumentList argumentList = new ArgumentList(arguments);
		argumentList.TakeAll(out object first, out object second, out object third);
		// A null receiver becomes Undefined.Value, so ConvertValue always receives a script value
		// as its last argument.
		return ConvertValue(first, second, third, thisObject ?? Undefined.Value);
	}

	private sealed class ValueHolder
	{
		public object value;
	}

	private sealed class StatusInfo
	{
		public CodabixNodeValueStatusCode? statusCode;

		public string statusText;

		public DateTime? timestamp;

		public object payload;
	}

	private sealed class PairHolder
	{
		public object first;

		public object second;
	}

	private sealed class NodeValueContext
	{
		public CodabixNodeValue nodeValue;

		public ObjectInstance nodeObject;

		public ValueConverterFunction parent;
	}
}
