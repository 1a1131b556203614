/*
 * A script-callable native function tied to a node object. A call unpacks up to four script
 * arguments and forwards them, with the receiver, to Project.
 */
using System.Diagnostics;
using Codabix;
using Jurassic;

internal sealed partial class ProjectionFunction : GenericNativeFunction<ScriptFunctionObject.ScriptValue>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly NodeScriptObject2 nodeObject;

	/// <summary>
	/// The trailing 4 matches the four arguments that CallLateBoundCore unpacks.
	/// </summary>
	public ProjectionFunction(NodeScriptObject2 nodeObject, UnsupportedCallTarget target, ScriptFunctionObject prototype)
		: base(nodeObject.GetRuntime(), target, prototype, StringLookup.GetString(2120455246), 4)
	{
		this.nodeObject = nodeObject;
	}

	protected override object CallLateBoundCore(object thisObject, params object[] arguments)
	{
		ArgumentList argumentList = new ArgumentList(arguments);
		argumentList.TakeAll(out object first, out object second, out object third, out object fourth);
		// A null receiver is replaced by Undefined.Value, so Project always gets a script value as
		// its last argument.
		return Project(first, second, third, fourth, thisObject ?? Undefined.Value);
	}

	private sealed class TypeValueHolder
	{
		public CodabixTypeValue typeValue;
	}

	private sealed class LabeledArguments
	{
		public object receiver;

		public object argument;

		public object extra;

		public string label;
	}
}
