/*
 * Script-callable function for type definitions. A call unpacks up to eleven arguments and
 * forwards them, with the receiver, to DefineType. The constructor also attaches two static
 * methods that resolve to DefineType and DescribeType. TypeDefinitionState gathers the parts of
 * one definition: names, documentation, type code, size, values, and fields with optional indexes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Codabix;
using Jurassic;

internal sealed partial class TypeDefinitionFunction : GenericNativeFunction<TypePrototype.TypeWrapper>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly NodeScriptObject2 nodeObject;

	public TypeDefinitionFunction(NodeScriptObject2 nodeObject, TypePrototype prototype)
		: base(nodeObject.GetRuntime(), null, prototype, StringLookup.GetString(2120455210), 5)
	{
		this.nodeObject = nodeObject;
		// Both static methods take an argument array and are declared with length 0.
		engine.DefineFunction(this, StringLookup.GetString(2120462979), new Func<object, object[], object>(DefineType), 0, false, null);
		engine.DefineFunction(this, StringLookup.GetString(2120462994), new Func<object, object[], object>(DescribeType), 0, false, null);
	}

	protected override object CallLateBoundCore(object thisObject, params object[] arguments)
	{
		ArgumentList argumentList = new ArgumentList(arguments);
		argumentList.TakeAll(out object first, out object second, out object third, out object fourth, out object fifth, out object sixth, out object seventh, out object eighth, out object ninth, out object tenth, out object eleventh);
		// A null receiver becomes Undefined.Value, so DefineType always receives a script value as
		// its last argument.
		return DefineType(first, second, third, fourth, fifth, sixth, seventh, eighth, ninth, tenth, eleventh, thisObject ?? Undefined.Value);
	}

	private sealed class CallArguments
	{
		public object[] values;

		public object target;
	}

	private sealed class TypeHolder
	{
		public CodabixType codabixType;
	}

	private sealed class TypeDefinitionState
	{
		public string typeName;

		public bool isStatic;

		public List<CodabixTypeValue> typeValues;

		public string namespaceName;

		public string documentation;

		public string sourceName;

		public string assemblyName;

		public CodabixTypeCode typeCode;

		public List<CodabixTypeField> typeFields;

		public int? size;

		public List<int?> fieldIndexes;
	}
}
