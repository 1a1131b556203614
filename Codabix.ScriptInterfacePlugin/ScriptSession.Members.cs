using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Jurassic;
using Jurassic.Library;
using Lorvirix;

// The session's run: the bootstrap script and the script run once on Start, under the session's lock; later calls into
// the script (events, timers, promise callbacks, HTTP requests) take the same lock. The engine's pending promise
// reactions run after each call.
internal sealed partial class ScriptSession
{
    private static readonly ConditionalWeakTable<ScriptEngine, ScriptSession> sessionsByEngine = new();

    private readonly Queue<Action> postedActions = new();

    /// <summary>Run after each call into the script: Jurassic runs the promise reactions a call queued when a script ends.</summary>
    private static readonly CompiledScript emptyScript = CompiledScript.Compile(new StringScriptSource(string.Empty));


    private static ScriptEngine CreateEngine()
    {
        return new ScriptEngine();
    }

    private void Initialize()
    {
        sessionsByEngine.AddOrUpdate(engine, this);
        cancellation = new CancellationTokenSource();
        SetState(CodabixScriptState.NotRunning);
    }

    internal static ScriptSession FromEngine(ScriptEngine scriptEngine) => sessionsByEngine.TryGetValue(scriptEngine, out var session) ? session : null;

    public long GetId() => id;

    public string GetName() => name;

    public ScriptEngine GetEngine() => engine;

    public ScriptEngine GetScriptEngine() => engine;

    public ObjectInstance GetObjectPrototype() => engine.Object.InstancePrototype;

    public object GetSyncRoot() => syncRoot;

    public CancellationToken GetCancellationToken() => cancellation?.Token ?? CancellationToken.None;

    public PluginServiceHost GetServiceHost() => host;

    public PluginServiceHost GetCoreServices() => host;

    public PluginServiceHost GetNodeLockManager() => host;

    public ScriptSession GetEventLoop() => this;

    public ScriptRuntime GetRuntime() => runtime;

    public Exception GetInitializationError() => initializationError;

    public CodabixScriptState GetState()
    {
        lock (syncRoot)
        {
            return state;
        }
    }

    private void SetState(CodabixScriptState newState)
    {
        lock (syncRoot)
        {
            state = newState;
        }
    }

    /// <summary>Starts the script: runs the bootstrap script and the script in a new runtime.</summary>
    public void Start()
    {
        if (initializationError != null)
        {
            host.ReportError(this, initializationError);
            return;
        }
        using ICodabixNodeLock nodeLock = EnterNodeLock();
        using IDisposable accessLevel = nodeLock?.EnterAccessLevel(CodabixNodeLockAccessLevel.Write);
        lock (syncRoot)
        {
            runCount++;
            startTimestamp = Environment.TickCount64;
            runtime = new ScriptRuntime(this);
            SetState(CodabixScriptState.Running);
            try
            {
                runtime.Install();
                bootstrapScript.Execute(engine);
                compiledScript.Execute(engine);
                RunPending();
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                Fail(ex);
            }
        }
    }

    /// <summary>Stops the script: its timers, subscriptions, handlers and pending operations end.</summary>
    public void Stop()
    {
        using ICodabixNodeLock nodeLock = EnterNodeLock();
        using IDisposable accessLevel = nodeLock?.EnterAccessLevel(CodabixNodeLockAccessLevel.Write);
        lock (syncRoot)
        {
            stopRequested = true;
            cancellation?.Cancel();
            runtime?.Dispose();
            if (state == CodabixScriptState.Running)
            {
                SetState(CodabixScriptState.Stopped);
            }
        }
    }

    /// <summary>Stops the script after an uncaught error and reports it.</summary>
    public void Fail(Exception exception)
    {
        using (ICodabixNodeLock nodeLock = EnterNodeLock())
        using (nodeLock?.EnterAccessLevel(CodabixNodeLockAccessLevel.Write))
        lock (syncRoot)
        {
            cancellation?.Cancel();
            runtime?.Dispose();
            SetState(CodabixScriptState.StoppedAndFaulted);
        }
        host.ReportError(this, exception);
    }

    /// <summary>Calls into the script under the session's lock; an uncaught error stops the script.</summary>
    public object Invoke(Func<object> call)
    {
        using ICodabixNodeLock nodeLock = EnterNodeLock();
        using IDisposable accessLevel = nodeLock?.EnterAccessLevel(CodabixNodeLockAccessLevel.Write);
        lock (syncRoot)
        {
            if (state != CodabixScriptState.Running)
            {
                return Undefined.Value;
            }
            try
            {
                object result = call();
                RunPending();
                return result;
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                Fail(ex);
                return Undefined.Value;
            }
        }
    }

    /// <summary>
    /// Calls into the script take the node lock before the session's lock (as the engine's node events hold it when they
    /// call a listener); null when this thread holds the node lock already.
    /// </summary>
    private ICodabixNodeLock EnterNodeLock()
    {
        ICodabixNodeService nodeService = host.GetNodeService();
        return nodeService.CurrentNodeLock == null ? nodeService.EnterLock(CodabixNodeLockMode.ReadWrite) : null;
    }

    /// <summary>Runs the actions posted and the engine's queued promise reactions.</summary>
    private void RunPending()
    {
        while (true)
        {
            emptyScript.Execute(engine);
            if (postedActions.Count > 0)
            {
                postedActions.Dequeue()();
            }
            else if (engine.EventQueueCount > 0)
            {
                engine.ExecuteNextEventQueueAction();
            }
            else
            {
                break;
            }
        }
    }

    public void Post(Action action)
    {
        lock (syncRoot)
        {
            postedActions.Enqueue(action);
        }
    }

    /// <summary>Runs an asynchronous operation of the script; the session waits for it when it stops.</summary>
    public void Run(Func<Task> operation)
    {
        host.RunBackground(operation);
    }

    /// <summary>Schedules a job (an HTTP request) and returns its id.</summary>
    public long ScheduleSync(object job)
    {
        return Interlocked.Increment(ref nextJobId);
    }

    private long nextJobId;
}

internal static class ScriptEngineExtensions
{
    /// <summary>Throws when the session of the engine is stopping.</summary>
    public static void CheckCancellationRequest(this ScriptEngine engine)
    {
        ScriptSession.FromEngine(engine)?.GetCancellationToken().ThrowIfCancellationRequested();
    }
}
