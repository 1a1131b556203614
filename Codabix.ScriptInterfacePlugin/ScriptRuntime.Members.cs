using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Jurassic;
using Jurassic.Library;
using Lorvirix;

// The members of ScriptRuntime its callers use (several of them under more than one name).
internal sealed partial class ScriptRuntime
{
    public ScriptSession GetSession() => session;

    public ScriptSession GetEngineObject() => session;

    public ScriptSession GetHost() => session;

    public ScriptSession GetContext() => session;

    public ScriptSession GetHostServices() => session;

    public ScriptSession GetScriptHost() => session;

    public ScriptRuntime GetRuntime() => this;

    public ScriptUtilityObject GetUtilityObject() => utilityObject;

    public NodeScriptObject2 GetNodeObject() => nodeObject;

    public NodeEventSubscriber GetNodeEventSubscriber() => nodeEventSubscriber;

    public TimerScheduler GetTimerScheduler() => timerScheduler;

    public bool IsActive() => isActive && !disposed;

    public ICodabixNodeLock GetNodeLock() => nodeObject.GetCurrentLock();

    /// <summary>Puts the runtime's objects into the engine's global object, where the bootstrap script takes them.</summary>
    public void Install()
    {
        ScriptEngine engine = session.GetEngine();
        ObjectInstance natives = engine.Object.Construct();
        natives["codabix"] = nodeObject;
        natives["logger"] = utilityObject;
        natives["runtime"] = environmentObject;
        natives["timer"] = timerScheduler;
        natives["net"] = networkModule;
        natives["streams"] = streamPrototype;
        natives["history"] = nodeHistoryObject;
        natives["events"] = nodeEventSubscriber;
        natives["helper"] = helperObject;
        natives["file"] = new FileSystemModule2(this);
        natives["Blob"] = nodeObject.GetBlobConstructor();
        natives["NodeValue"] = nodeObject.GetNodeValueConstructor();
        foreach (NativeFunction constructor in nodeObject.GetTypeConstructors())
        {
            natives[(string)constructor["name"]] = constructor;
        }
        engine.SetGlobalValue("__natives", natives);
    }

    public void DefineMember(ObjectInstance target, string name, Func<object, object[], object> function, int length, bool enumerable = true, object unused = null)
    {
        target.DefineProperty(name, new PropertyDescriptor(new DelegateFunction(session.GetEngine().Function.InstancePrototype, null, name, length, function), PropertyAttributes.NonEnumerable), true);
    }

    public void DefineMember(ObjectInstance target, string name, ObjectInstance value)
    {
        target.DefineProperty(name, new PropertyDescriptor(value, PropertyAttributes.Sealed), true);
    }

    public void DefineMethod(ObjectInstance target, string name, Func<object, object[], object> function, int length, bool enumerable, object unused) => DefineMember(target, name, function, length, enumerable);

    public void DefineFunction(ObjectInstance target, string name, Func<object, object[], object> function, int length, bool enumerable, object unused) => DefineMember(target, name, function, length, enumerable);

    public void SetGlobalFunction(ObjectInstance target, string name, Func<object, object[], object> function, int length, bool enumerable, object unused) => DefineMember(target, name, function, length, enumerable);

    public void SetGlobalFunction(ObjectInstance target, string name, ObjectInstance value) => DefineMember(target, name, value);

    /// <summary>Defines an accessor property whose getter and setter take the object the script calls them on.</summary>
    public void DefineAccessor(ObjectInstance target, string name, Func<object, object> getter, Action<object, object> setter, bool enumerable)
    {
        var binding = new EventBinding { owner = this, getter = getter, setter = setter, isEnabled = true };
        ObjectInstance prototype = session.GetEngine().Function.InstancePrototype;
        var get = new DelegateFunction(prototype, null, "get " + name, 0, (thisObject, arguments) => binding.getter(thisObject));
        var set = setter == null ? null : new DelegateFunction(prototype, null, "set " + name, 1, (thisObject, arguments) =>
        {
            binding.setter(thisObject, arguments.Length > 0 ? arguments[0] : Undefined.Value);
            return Undefined.Value;
        });
        target.DefineProperty(name, new PropertyDescriptor(get, set, enumerable ? PropertyAttributes.Configurable | PropertyAttributes.Enumerable : PropertyAttributes.Configurable), true);
    }

    /// <summary>Defines a function whose <c>this</c> must be a <see cref="BoxedValue{T}"/>.</summary>
    public void DefineFunction<T>(ObjectInstance target, string name, Func<T, object[], object> function, int length, bool enumerable)
    {
        var dispatcher = new ResultDispatcher<T> { target = target, handler = function };
        DefineMember(target, name, dispatcher.Dispatch, length, enumerable);
    }

    /// <summary>Defines an accessor property whose <c>this</c> must be a <see cref="BoxedValue{T}"/>.</summary>
    public void DefineProperty<T>(ObjectInstance target, string name, Func<T, object> getter, Action<T, object> setter, bool enumerable)
    {
        var bridge = new CallbackBridge<T> { engine = target, getter = getter, setter = setter };
        DefineAccessor(target, name, bridge.GetValue, setter == null ? null : bridge.SetValue, enumerable);
    }

    /// <summary>Runs an action on the session (under its lock) when the current call has returned.</summary>
    public void Post(Action action)
    {
        session.Post(action);
    }

    public void RegisterDeferredAction(DeferredActionBase action)
    {
        lock (session.GetSyncRoot())
        {
            deferredActions.Add(action);
        }
    }

    public void UnregisterDeferredAction(DeferredActionBase action)
    {
        lock (session.GetSyncRoot())
        {
            deferredActions.Remove(action);
        }
    }

    public void AddSubscription(EventSubscription subscription, bool pinned)
    {
        subscriptions.Add(subscription);
        if (pinned)
        {
            pinnedSubscriptions.Add(subscription);
        }
    }

    public void RemoveSubscription(EventSubscription subscription)
    {
        subscriptions.Remove(subscription);
        pinnedSubscriptions.Remove(subscription);
    }

    public List<TimerEntry> GetTimers() => timers;

    /// <summary>Returns a promise that runs <paramref name="asyncSource"/> and resolves (on the session) with its result.</summary>
    public PromiseInstance CreatePromise<T>(Func<Task<T>> asyncSource, Func<T, object> transform = null)
    {
        ScriptEngine engine = session.GetEngine();
        var context = new PromiseContext<T>
        {
            runtime = this,
            asyncSource = asyncSource,
            transform = transform,
            errorValue = engine.Error.Construct(string.Empty),
        };
        return engine.Promise.Construct(new DelegateFunction(engine.Function.InstancePrototype, null, string.Empty, 2, (thisObject, arguments) =>
        {
            context.Start((FunctionInstance)arguments[0], (FunctionInstance)arguments[1]);
            return Undefined.Value;
        }));
    }

    public static string GetObsoleteMessage(string obsolete, string replacement) => "'" + obsolete + "' is obsolete; use '" + replacement + "' instead.";

    public static string GetErrorCode(Exception exception) => exception.GetType().Name;

    public static void FillErrorObject(ErrorInstance error, Exception exception)
    {
        error["message"] = exception.Message;
    }

    /// <summary>Converts an exception thrown to a script into the JavaScript error it sees.</summary>
    public JavaScriptException ToScriptException(Exception exception)
    {
        if (exception is JavaScriptException javaScriptException)
        {
            return javaScriptException;
        }
        return new JavaScriptException(ErrorType.Error, exception.Message, exception);
    }

    public IEnumerable<object> EnumerateValues(object[] items)
    {
        return new ObjectValueEnumerator(-2) { runtime = this, items = items };
    }

    private void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }
        disposed = true;
        isActive = false;
        if (disposing)
        {
            foreach (TimerEntry timer in timers.ToArray())
            {
                timer.Cancel();
            }
            timers.Clear();
            foreach (EventSubscription subscription in subscriptions.ToArray())
            {
                subscription.Release();
            }
            pinnedSubscriptions.Clear();
            foreach (DeferredActionBase action in new List<DeferredActionBase>(deferredActions))
            {
                action.Abandon();
            }
            deferredActions.Clear();
        }
    }
}
