/*
 * Base for dispatchers that hold a configuration handler, an upload callback, an optional download
 * check and a batching interval in milliseconds, 200 by default. Subclasses supply message
 * processing, publishing and flushing. The dispatch loop and the run cycle share the signal queue,
 * the semaphore and SyncRoot.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

internal abstract partial class QueuedDispatcher :
    IDisposable
{
    protected readonly Codabix.Handlers.Configuration.ConfigurationHandler Configuration;
    private readonly Action<JObject> m_upload;
    private readonly Func<Boolean> m_download;
    private readonly Int32 m_interval;
    /// <summary>
    /// Lock shared with subclasses; the dispatch loop holds it while it flushes.
    /// </summary>
    protected readonly Object SyncRoot = new object();
    private Task m_task;
    private Boolean m_run;

    private ConcurrentQueue<DispatchSignal> m_instructions;
    private SemaphoreSlim m_semaphore;
    private Boolean m_active;

    /// <summary>
    /// Stop ends the dispatch loop, and any other signal only delays the next flush.
    /// </summary>
    protected enum DispatchSignal
    {
        Stop,
        ReadOrWrite
    }

    protected abstract void ProcessMessage(JObject configuration);
    protected abstract void Publish();
    protected abstract void FlushQueue();

    public QueuedDispatcher(Codabix.Handlers.Configuration.ConfigurationHandler configuration, Action<JObject> upload, Func<Boolean> download = null, Int32 interval = 200)
    {
        Configuration = configuration;
        m_upload = upload;
        m_download = download;
        m_interval = interval;
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
