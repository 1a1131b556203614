using System;
using System.Threading;
using Jurassic;
using Jurassic.Library;

/// <summary>The script's timers (<c>timer</c>): setTimeout, setInterval, clearTimeout, clearInterval and delayAsync.</summary>
internal sealed class TimerScheduler : ObjectInstance
{
    private readonly ScriptRuntime runtime;

    private long nextId;

    public TimerScheduler(ScriptRuntime runtime)
        : base(runtime.GetEngineObject().GetObjectPrototype())
    {
        this.runtime = runtime;
        runtime.DefineMember(this, "setTimeout", (thisObject, arguments) => Add(arguments, false), 2);
        runtime.DefineMember(this, "setInterval", (thisObject, arguments) => Add(arguments, true), 2);
        runtime.DefineMember(this, "clearTimeout", Clear, 1);
        runtime.DefineMember(this, "clearInterval", Clear, 1);
        runtime.DefineMember(this, "delayAsync", Delay, 1);
    }

    private object Add(object[] arguments, bool repeat)
    {
        if (arguments.Length == 0 || arguments[0] is not FunctionInstance function)
        {
            throw new JavaScriptException(ErrorType.TypeError, "The first argument must be a function.");
        }
        int interval = Math.Max(arguments.Length > 1 ? TypeConverter.ToInt32(arguments[1]) : 0, repeat ? 1 : 0);
        object[] callArguments = arguments.Length > 2 ? arguments[2..] : Array.Empty<object>();
        long id = ++nextId;
        TimerEntry entry = null;
        var subscription = EventSubscription.Create(runtime, function, (f, args) =>
        {
            if (!repeat)
            {
                runtime.GetTimers().Remove(entry);
            }
            return f.Call(Engine.Global, callArguments);
        }, () => entry?.Cancel(), true);
        entry = new TimerEntry(id, interval, repeat, subscription);
        runtime.GetTimers().Add(entry);
        return (double)id;
    }

    private object Clear(object thisObject, object[] arguments)
    {
        if (arguments.Length > 0 && arguments[0] is not Undefined && arguments[0] is not Null)
        {
            long id = (long)TypeConverter.ToNumber(arguments[0]);
            TimerEntry entry = runtime.GetTimers().Find(timer => timer.GetId() == id);
            if (entry != null)
            {
                runtime.GetTimers().Remove(entry);
                entry.Cancel();
            }
        }
        return Undefined.Value;
    }

    private object Delay(object thisObject, object[] arguments)
    {
        int milliseconds = arguments.Length > 0 ? TypeConverter.ToInt32(arguments[0]) : 0;
        CancellationToken token = runtime.GetSession().GetCancellationToken();
        return runtime.CreatePromise(async () =>
        {
            await System.Threading.Tasks.Task.Delay(Math.Max(milliseconds, 0), token);
            return Undefined.Value;
        });
    }
}
