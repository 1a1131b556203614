using System;
using System.Collections.Generic;
using Codabix;
using Lorvirix;

internal abstract partial class CodabixServiceProviderBase
{
    /// <summary>
    /// Returns a copy of the services exported while this catalog runs (filled by <see cref="Start"/>, emptied by <see cref="Stop"/>).
    /// </summary>
    protected IReadOnlyList<ICodabixService> GetServiceSnapshot()
    {
        lock (this.services)
        {
            return this.services.ToArray();
        }
    }

    /// <summary>
    /// Starts, in export order, the exported services that have a life cycle of their own (<see cref="ICodabixServiceHost"/>);
    /// when one fails, the ones already started are stopped again.
    /// </summary>
    private void StartHostedServices(Action<string> log)
    {
        var snapshot = this.GetServiceSnapshot();
        int index = 0;

        try
        {
            for (; index < snapshot.Count; index++)
            {
                (snapshot[index] as ICodabixServiceHost)?.Start(log);
            }
        }
        catch
        {
            for (index--; index >= 0; index--)
            {
                try
                {
                    (snapshot[index] as ICodabixServiceHost)?.Stop(log);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                }
            }

            throw;
        }
    }

    /// <summary>
    /// Stops the exported services that have a life cycle of their own, in reverse export order.
    /// </summary>
    private void StopHostedServices(Action<string> log)
    {
        var snapshot = this.GetServiceSnapshot();

        for (int index = snapshot.Count - 1; index >= 0; index--)
        {
            (snapshot[index] as ICodabixServiceHost)?.Stop(log);
        }
    }
}
