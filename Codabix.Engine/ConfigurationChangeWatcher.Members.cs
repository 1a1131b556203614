using Codabix.Handlers.Configuration;
using Newtonsoft.Json.Linq;

// Sends the entries of the runtime log (ChangeRegistry) to the client of a configuration session, in batches.
internal sealed partial class ConfigurationChangeWatcher
{
    public new void Start()
    {
        var backlog = this._configurationHandlerInternal.Subscribe(this.OnEntryLogged);
        lock (SyncRoot)
        {
            this._ownRegistrations.AddRange(backlog);
        }

        base.Start();
        if (backlog.Length > 0)
        {
            this.Signal();
        }
    }

    private void OnEntryLogged(ConfigurationHandler.RuntimeLogEntry entry)
    {
        lock (SyncRoot)
        {
            if (this._stop)
            {
                return;
            }

            this._ownRegistrations.Add(entry);
        }

        this.Signal();
    }

    protected override void ProcessMessage(JObject configuration)
    {
        this.Upload(configuration);
    }

    protected override void Publish()
    {
        lock (SyncRoot)
        {
            this.FlushQueue();
        }
    }

    /// <summary>Sends the collected entries (called under the lock).</summary>
    protected override void FlushQueue()
    {
        if (this._ownRegistrations.Count == 0)
        {
            return;
        }

        var entries = new JArray();
        foreach (var entry in this._ownRegistrations)
        {
            entries.Add(entry.ToJson());
        }

        this._ownRegistrations.Clear();
        if (!this.ShouldBreak())
        {
            this.ProcessMessage(new JObject { ["entries"] = entries });
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this._configurationHandlerInternal.Unsubscribe(this.OnEntryLogged);
            lock (SyncRoot)
            {
                this._stop = true;
                this._ownRegistrations.Clear();
            }
        }

        base.Dispose(disposing);
    }
}
