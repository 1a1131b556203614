using System;
using System.Collections.Generic;
using Codabix;
using Lorvirix;

/// <summary>
/// The engine's service provider: the service catalogs that CodabixEngine.StartEngine builds, started in their order and
/// stopped in reverse order.
/// </summary>
internal sealed partial class ServiceHost
{
    /// <summary>
    /// Creates the service provider over the given catalogs (not started yet).
    /// </summary>
    internal static ServiceHost Create(IEnumerable<ICodabixServiceHost> serviceHosts)
    {
        Guard.DenyNull(serviceHosts, nameof(serviceHosts));

        var serviceHost = new ServiceHost();
        foreach (var host in serviceHosts)
        {
            Guard.DenyNull(host, nameof(serviceHosts));
            serviceHost.hosts.Add(host);
        }

        instance = serviceHost;
        return serviceHost;
    }

    /// <summary>
    /// Returns the service catalogs.
    /// </summary>
    internal IEnumerable<ICodabixServiceHost> GetServices()
    {
        return this.hosts.ToArray();
    }

    /// <summary>
    /// Starts the catalogs in their order; when one fails, the ones already started are stopped and the error is rethrown.
    /// </summary>
    internal void Start(Action<string> updateStatusCallback)
    {
        this.registry.Start(updateStatusCallback);
    }

    /// <summary>
    /// Stops the started catalogs in reverse order.
    /// </summary>
    internal void Stop(Action<string> updateStatusCallback)
    {
        this.registry.Stop(updateStatusCallback);
    }
}

/// <summary>
/// The service catalogs of a <see cref="ServiceHost"/>, in start order.
/// </summary>
internal sealed class ServiceNodeCollection : List<ICodabixServiceHost>
{
}

/// <summary>
/// Starts and stops the catalogs of a <see cref="ServiceNodeCollection"/> and remembers how many of them run.
/// </summary>
internal sealed class ServiceRegistry
{
    private readonly ServiceNodeCollection hosts;
    private int startedCount;

    public ServiceRegistry(ServiceNodeCollection hosts)
    {
        this.hosts = hosts;
    }

    public void Start(Action<string> log)
    {
        if (this.startedCount != 0)
        {
            throw new InvalidOperationException();
        }

        try
        {
            for (; this.startedCount < this.hosts.Count; this.startedCount++)
            {
                this.hosts[this.startedCount].Start(log);
            }
        }
        catch
        {
            try
            {
                this.Stop(log);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
            }

            throw;
        }
    }

    public void Stop(Action<string> log)
    {
        List<Exception> errors = null;

        for (; this.startedCount > 0; this.startedCount--)
        {
            try
            {
                this.hosts[this.startedCount - 1].Stop(log);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                (errors ??= new List<Exception>()).Add(ex);
            }
        }

        if (errors != null)
        {
            if (errors.Count == 1)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(errors[0]);
            }

            throw new AggregateException(errors);
        }
    }
}
