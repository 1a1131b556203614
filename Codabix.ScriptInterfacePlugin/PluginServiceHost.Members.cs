using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Lorvirix;

// Runs the project's scripts (ICodabixScriptService): a session for each enabled script; the worker thread looks for
// changed, added, disabled and deleted scripts and restarts their sessions.
internal sealed partial class PluginServiceHost
{
    private readonly Dictionary<long, string> runningSources = new();

    private ICodabixScriptService scriptService;

    private string dataDirectory;

    public ICodabixNodeService GetNodeService() => nodeService;

    public ICodabixUserService GetUserService() => userService;

    public ICodabixRequestHandlerService GetRequestHandlerService() => requestHandlerService;

    public object GetSyncRoot() => syncRoot;

    /// <summary>A write lock of the node tree for the caller's execution flow (so not an async method).</summary>
    public Task<ICodabixNodeLock> AcquireNodeLockAsync() => nodeService.EnterLockAsync(CodabixNodeLockMode.ReadWrite);

    public Task<ICodabixNodeLock> AcquireAsync() => AcquireNodeLockAsync();

    public Task<ICodabixNodeLock> LockTableAsync() => AcquireNodeLockAsync();

    public string GetDataDirectory() => dataDirectory;

    public void Start(ICodabixScriptService scriptService, string dataDirectory)
    {
        this.scriptService = scriptService;
        this.dataDirectory = dataDirectory;
        isRunning = true;
        workerSignal = new SemaphoreSlim(0);
        workerThread = new Thread(RunWorker) { IsBackground = true, Name = "Codabix Script Sessions" };
        workerThread.Start();
    }

    public void Stop()
    {
        lock (syncRoot)
        {
            isRunning = false;
        }
        workerSignal?.Release();
        workerThread?.Join();
        lock (syncRoot)
        {
            foreach (ScriptSession session in sessions.Values)
            {
                session.Stop();
            }
            sessions.Clear();
            runningSources.Clear();
        }
    }

    /// <summary>Brings the sessions in line with the scripts now, then again each second.</summary>
    private void RunWorker()
    {
        while (true)
        {
            lock (syncRoot)
            {
                if (!isRunning)
                {
                    return;
                }
            }
            try
            {
                UpdateSessions();
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                CodabixRuntimeLog.LogError("Script interface: the scripts could not be read: " + ex.Message);
            }
            workerSignal.Wait(1000);
        }
    }

    private void UpdateSessions()
    {
        var scripts = scriptService.GetScripts(true).ToDictionary(script => script.Id);
        foreach (long id in runningSources.Keys.ToArray())
        {
            if (!scripts.TryGetValue(id, out ICodabixScript script) || !script.Enabled || GetSource(script) != runningSources[id])
            {
                StopSession(id);
            }
        }
        foreach (ICodabixScript script in scripts.Values)
        {
            if (script.Enabled && !runningSources.ContainsKey(script.Id))
            {
                StartSession(script);
            }
        }
    }

    private static string GetSource(ICodabixScript script) => script.SourceScript ?? script.SourceScriptDraft ?? string.Empty;

    private void StartSession(ICodabixScript script)
    {
        string source = GetSource(script);
        var session = new ScriptSession(this, script.Id, script.Name, source, null, 0, new List<string>(), new Dictionary<string, string>());
        lock (syncRoot)
        {
            if (!isRunning)
            {
                return;
            }
            sessions[script.Id] = session;
            runningSources[script.Id] = source;
        }
        CodabixRuntimeLog.LogInfo("Script '" + script.Name + "' started.");
        session.Start();
    }

    private void StopSession(long id)
    {
        ScriptSession session;
        lock (syncRoot)
        {
            sessions.Remove(id, out session);
            runningSources.Remove(id);
        }
        if (session != null)
        {
            session.Stop();
            CodabixRuntimeLog.LogInfo("Script '" + session.GetName() + "' stopped.");
        }
    }

    /// <summary>Reports an error of a script (it does not stop the other scripts).</summary>
    public void ReportError(ScriptSession session, Exception exception)
    {
        CodabixRuntimeLog.LogError("Script '" + session.GetName() + "' failed: " + exception.Message);
    }

    /// <summary>Runs an asynchronous operation of a script in the background.</summary>
    public void RunBackground(Func<Task> operation)
    {
        backgroundOperations.BeginOperation();
        Task.Run(async () =>
        {
            try
            {
                await operation();
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                CodabixRuntimeLog.LogError("Script interface: " + ex.Message);
            }
            finally
            {
                backgroundOperations.EndOperation();
            }
        });
    }
}
