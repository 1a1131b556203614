/*
 * Builds a script object whose members are registered once, in the constructor, through the shared
 * ScriptRuntime: one read-only property and two functions. The property and the first function
 * both resolve to Access; the second function resolves to Apply. Each receives an ObjectWrapper as
 * its typed receiver, and the nested classes are plain field holders.
 */
using System;
using System.Diagnostics;
using Codabix;
using Jurassic.Library;

internal sealed partial class ScriptHostObject : ObjectInstance
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly ScriptRuntime runtime;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly NodeScriptObject2 nodeObject;

	public ScriptHostObject(NodeScriptObject2 nodeObject)
		: base(nodeObject.Engine)
	{
		// The runtime is fetched first because every member registration below goes through it.
		runtime = nodeObject.GetRuntime();
		this.nodeObject = nodeObject;
		// The getter is Access and the setter is null, so the property cannot be assigned from
		// script; the function registered next uses the array-argument overload of Access.
		runtime.DefineProperty<ObjectWrapper>(this, StringLookup.GetString(2120452330), new Func<ObjectWrapper, object>(Access), null, false);
		runtime.DefineFunction<ObjectWrapper>(this, StringLookup.GetString(2120453816), new Func<ObjectWrapper, object[], object>(Access), 1, false);
		// Apply is declared with length 2 and Access with length 1; false is passed as the last
		// flag for all three members.
		runtime.DefineFunction<ObjectWrapper>(this, StringLookup.GetString(2120453844), new Func<ObjectWrapper, object[], object>(Apply), 2, false);
	}

	public readonly partial struct ObjectWrapper
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly CodabixObject codabixObject;

		public ObjectWrapper(CodabixObject codabixObject)
		{
			this.codabixObject = codabixObject;
		}
	}

	[Serializable]
	private sealed class ProjectorCache
	{
		public static Func<CodabixTypeField, int, (CodabixTypeField, int?)> projector;

		public static readonly ProjectorCache instance = new ProjectorCache();
	}

	private sealed class NameHolder
	{
		public string text;
	}

	private sealed class TypeMemberContext
	{
		public object key;

		public CodabixType type;

		public int index;

		public ObjectWrapper wrapper;

		public object value;
	}

	private sealed class MemberContext
	{
		public object target;

		public ObjectWrapper wrapper;
	}
}
