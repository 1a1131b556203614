/*
 * Collects service objects from an overridable source when Start runs and holds them in a list
 * until Stop clears it. GetServices filters the entries returned by GetServiceSnapshot by type.
 * Starting and stopping go through virtual hooks that subclasses may replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Codabix;

internal abstract partial class CodabixServiceProviderBase : ICodabixServiceHost, ICodabixServiceProvider
{
    private readonly List<ICodabixService> services = new List<ICodabixService>();

    public IEnumerable<T> GetServices<T>()
        where T : ICodabixService
    {
        foreach (var service in this.GetServiceSnapshot())
        {
            if (service is T typedService)
            {
                yield return typedService;
            }
        }
    }

    protected virtual IEnumerable<ICodabixService> GetServiceSources() => this.EnumerateExportedServices();
    protected virtual void StartServices(Action<String> debug) => this.StartHostedServices(debug);
    protected virtual void StopServices(Action<String> debug) => this.StopHostedServices(debug);

    public void Start(Action<String> log = null)
    {
        // Null entries from the source are dropped, and the list is appended to rather than
        // replaced.
        services.AddRange(this.GetServiceSources().Where(serviceObject => serviceObject != null));

        this.StartServices(log);
    }

    public void Stop(Action<String> log = null)
    {
        this.StopServices(log);

        // The list is emptied only after the stop hook has run.
        services.Clear();
    }
}
