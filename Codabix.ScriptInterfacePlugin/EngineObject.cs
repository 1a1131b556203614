using Codabix;

internal abstract class EngineObject<T> : Jurassic.Library.ObjectInstance where T : DeferredActionBase
{
	protected readonly ScriptRuntime engine;

	public EngineObject(ScriptRuntime runtime)
		: base(runtime.xc().adt())
	{
		engine = runtime;
		runtime.xc<T>(this, StringLookup.beb(2120454551), GetObject, 0, false);
		runtime.xc<T>(this, StringLookup.beb(2120454564), GetObjectDeprecated, 0, false);
	}

	private Jurassic.Library.ObjectInstance GetObject(DeferredActionBase action, object[] arguments)
	{
		return action.anm();
	}

	private object GetObjectDeprecated(DeferredActionBase action, object[] arguments)
	{
		engine.xh().ov(ScriptRuntime.xa(StringLookup.beb(2120454568), StringLookup.beb(2120454593)), CodabixRuntimeLogCategory.Warning, false);
		GetObject(action, arguments);
		return Jurassic.Undefined.Value;
	}
}
