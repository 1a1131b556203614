/*
 * Pairs one SignalR caller context with its own background-operation tracker, and aborts that
 * connection on Close.
 */
using Microsoft.AspNetCore.SignalR;

using Codabix.Threading;

namespace Codabix.SignalRInterfacePlugin;

internal class HubConnection
{
    private readonly HubCallerContext context;

    private readonly CodabixBackgroundOperationTracker operationTracker = new();

    public HubConnection(HubCallerContext context)
    {
        this.context = context;
    }

    public CodabixBackgroundOperationTracker OperationTracker => this.operationTracker;

    public void Close()
    {
        // Calls Abort only while the connection-aborted token is not yet cancelled.
        if (this.context.ConnectionAborted.IsCancellationRequested == false)
            this.context.Abort();
    }
}
