/*
 * Node operation that repeatedly raises its triggered event under a read-write node lock until its
 * queue signal is released.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Codabix;

internal sealed partial class LockedNodeWatcher : NodeOperationBase
{
    private readonly ICodabixNodeService _nodeService;
    private readonly int _nodeWaitTimeout;
    private Task? _produceTask;
    private SemaphoreSlim? _queueSignal;

    public LockedNodeWatcher(ICodabixNodeService nodeService, int nodeWaitTimeout, List<(FileServerSyncAction syncAction, ICodabixNode actionNode, object? actionValue)> fileActions)
        : base(fileActions)
    {
        _nodeService = nodeService;
        _nodeWaitTimeout = nodeWaitTimeout;
    }

    private async Task ProduceAsync()
    {
        while (true)
        {
            // Each wait lasts up to the timeout in milliseconds. A release ends the loop, while a
            // timeout falls through; with 5000, the event fires about every 5000 ms plus the lock
            // wait. The semaphore must be set before this loop starts.
            if (await _queueSignal!.WaitAsync(_nodeWaitTimeout))
                break;

            // The event is raised while the lock is held, and the using block releases the lock
            // even if a handler throws.
            using (ICodabixNodeLock lockContext = await _nodeService.EnterLockAsync(CodabixNodeLockMode.ReadWrite))
            {
                OnTriggered(EventArgs.Empty);
            }
        }
    }
}
