using Microsoft.AspNetCore.SignalR;

using Beltanix.Threading;

namespace Beltanix.SignalRInterfacePlugin;

internal class HubConnection
{
    private readonly HubCallerContext context;

    private readonly BeltanixBackgroundOperationTracker operationTracker = new();

    public HubConnection(HubCallerContext context)
    {
        this.context = context;
    }

    public BeltanixBackgroundOperationTracker OperationTracker => this.operationTracker;

    public void Close()
    {
        if (this.context.ConnectionAborted.IsCancellationRequested == false)
            this.context.Abort();
    }
}
