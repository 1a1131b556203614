/*
 * Script object that defines two zero-argument functions tied to a deferred action of type T: one
 * returns the action's script object, while the deprecated one logs a warning, calls the first and
 * returns undefined.
 */
using Codabix;

internal abstract class EngineObject<T> : Jurassic.Library.ObjectInstance where T : DeferredActionBase
{
	protected readonly ScriptRuntime engine;

	public EngineObject(ScriptRuntime runtime)
		: base(runtime.GetSession().GetObjectPrototype())
	{
		engine = runtime;
		runtime.DefineFunction<T>(this, StringLookup.beb(2120454551), GetObject, 0, false);
		runtime.DefineFunction<T>(this, StringLookup.beb(2120454564), GetObjectDeprecated, 0, false);
	}

	private Jurassic.Library.ObjectInstance GetObject(DeferredActionBase action, object[] arguments)
	{
		return action.GetScriptObject();
	}

	private object GetObjectDeprecated(DeferredActionBase action, object[] arguments)
	{
		// The call is logged at warning level only and does not stop the call, which goes on to
		// the lookup.
		engine.GetUtilityObject().Log(ScriptRuntime.GetObsoleteMessage(StringLookup.beb(2120454568), StringLookup.beb(2120454593)), CodabixRuntimeLogCategory.Warning, false);
		GetObject(action, arguments);
		return Jurassic.Undefined.Value;
	}
}
