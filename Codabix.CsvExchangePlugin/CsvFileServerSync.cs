/*
 * Ties a CsvFileWriter's storage to the node service. The constructor subscribes to storage
 * changes and keeps the before and after sync actions, move targets, optional scoped resource and
 * trigger list for later use. A dedicated thread, a semaphore and a concurrent notification queue
 * are prepared for background work. The channel then sets mode and trigger, calls Start, and calls
 * Exit when stopping.
 */
using Codabix;
using Codabix.CsvExchangePlugin;
using Codabix.Threading;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Lorvirix;

/// <summary>
/// Handles live synchronization of a given file.
/// </summary>
internal sealed partial class CsvFileServerSync
{
    private readonly object syncRoot;

    private readonly CsvFileWriter provider;

    private readonly IScopedResource syncTransferer;

    private readonly CancellationTokenSource cancellationTokenSource;

    /// <summary>
    /// Each entry pairs a function that returns two name lists and a string with two callbacks.
    /// </summary>
    private readonly ConcurrentQueue<(Func<(NameList, NameList, string)>, Action, Action)> notificationQueue;

    private readonly SemaphoreSlim taskQueue;

    private readonly Thread taskThread;

    private readonly List<NodeOperationBase> triggers;

    private readonly ICodabixNodeService nodeService;

    private readonly NodeServiceHolder transferer;

    private readonly CsvFileServerSyncAction beforeSyncAction;

    private readonly CodabixNodeQueryExpression beforeSyncMoveTo;

    private readonly CsvFileServerSyncAction afterSyncAction;

    private readonly CodabixNodeQueryExpression afterSyncMoveTo;

    private bool started;

    private bool stopped;

    /// <summary>
    /// Left at the default until the channel calls EnableMode and EnableTrigger.
    /// </summary>
    private CsvFileServerSyncMode syncMode;

    private CsvFileServerSyncTrigger syncTrigger;

    public CsvFileServerSync(
        ICodabixNodeService nodeService,
        NodeServiceHolder transferer,
        CsvFileWriter provider,
        CsvFileServerSyncAction beforeSyncAction,
        CodabixNodeQueryExpression beforeSyncMoveTo,
        CsvFileServerSyncAction afterSyncAction,
        CodabixNodeQueryExpression afterSyncMoveTo,
        IScopedResource syncTransferer = null,
        List<NodeOperationBase> triggers = null)
    {
        // Only these three are required; syncTransferer and triggers may be null.
        Guard.DenyNull(nodeService, nameof(nodeService));
        Guard.DenyNull(transferer, nameof(transferer));
        Guard.DenyNull(provider, nameof(provider));

        this.nodeService = nodeService;
        this.transferer = transferer;
        this.provider = provider;
        // Subscribing here routes storage changes to OnFileContentChanged from construction on,
        // before Start is called.
        this.provider.GetStorage().AddValueChangedHandler(OnFileContentChanged);
        this.syncTransferer = syncTransferer;
        this.triggers = triggers;
        this.beforeSyncAction = beforeSyncAction;
        this.beforeSyncMoveTo = beforeSyncMoveTo;
        this.afterSyncAction = afterSyncAction;
        this.afterSyncMoveTo = afterSyncMoveTo;
        this.syncRoot = new object();
        this.cancellationTokenSource = new CancellationTokenSource();
        // Created with a count of zero, so a waiter blocks until something releases it.
        this.taskQueue = new SemaphoreSlim(0);
        // The thread is created here with RunTaskQueue as its body.
        this.taskThread = CodabixTaskFactory.CreateThread(RunTaskQueue);
        this.notificationQueue = new();
    }
}
