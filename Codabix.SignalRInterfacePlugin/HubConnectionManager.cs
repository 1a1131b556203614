/*
 * Tracks live SignalR hub connections by caller context, with one lock guarding the dictionary and
 * running flag. TryAddConnection registers a connection and begins an operation on the manager's
 * tracker only after Start and before Stop. RemoveConnectionAsync removes the connection, waits
 * for its tracker to shut down, and ends that operation. Stop refuses new connections, closes a
 * snapshot of the current ones, then shuts down the manager's tracker.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AspNetCore.SignalR;

using Codabix.Threading;

namespace Codabix.SignalRInterfacePlugin;

internal class HubConnectionManager
{
    private bool isRunning;

    private readonly object syncRoot = new object();

    private readonly Dictionary<HubCallerContext, HubConnection> activeConnections = new Dictionary<HubCallerContext, HubConnection>();

    private readonly CodabixBackgroundOperationTracker connectionTracker = new CodabixBackgroundOperationTracker();

    public HubConnectionManager()
    {
    }

    public HubConnection GetConnection(HubCallerContext context)
    {
        // The dictionary indexer throws KeyNotFoundException for a context that is not registered.
        lock (this.syncRoot)
            return this.activeConnections[context];
    }

    public bool TryAddConnection(HubCallerContext context)
    {
        lock (this.syncRoot)
            if (this.isRunning == true)
            {
                HubConnection connection = new HubConnection(context);
                this.activeConnections.Add(context, connection);
                this.connectionTracker.BeginOperation();
                return true;
            }

        return false;
    }

    public async Task RemoveConnectionAsync(HubCallerContext context)
    {
        try
        {
            HubConnection connection;
            lock (this.syncRoot)
                this.activeConnections.Remove(context, out connection);

            await connection.OperationTracker.ShutdownAsync();
        }
        finally
        {
            // Runs in finally, so the operation begun in TryAddConnection ends even when the
            // connection's shutdown throws.
            this.connectionTracker.EndOperation();
        }
    }

    public void Start()
    {
        lock (this.syncRoot)
            this.isRunning = true;
    }

    public void Stop()
    {
        Dictionary<HubCallerContext, HubConnection> connections;
        lock (this.syncRoot)
        {
            this.isRunning = false;
            // Copies under the lock so Close runs outside it while removals change the dictionary.
            connections = new Dictionary<HubCallerContext, HubConnection>(this.activeConnections);
        }

        foreach (HubConnection connection in connections.Values)
            connection.Close();

        this.connectionTracker.Shutdown();
    }
}
