/*
 * Connects a licensed device channel to a socket: it sends queued messages and reports write
 * results back to the node layer. Outgoing messages wait in a concurrent queue signalled by a
 * semaphore, and a loop writes each one and passes any error to its callback. A multi-value node
 * write becomes a WriteBatch shared by per-value WriteContexts. Once the completed count reaches
 * the expected count, the batch callback runs under the entity write lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;
using Codabix.Threading;
using Lorvirix;

internal sealed partial class StandbyController
{
    private readonly LicensedDeviceChannel Instance;
    private readonly ICodabixEntityService Entity;
    private readonly object _queueLock = new object();

    private ConnectionSettings.SettingsSnapshot? _settings;
    private EndpointSet.EndpointSetBinding? _endpoints;
    private ICodabixNode? _receiveNode;
    private ICodabixNode? _transmitNode;

    private CancellationTokenSource? _cts;
    private Task? _receiveLoopTask;
    /// <summary>
    /// Each outgoing message is paired with a callback that receives the write error, or null on
    /// success.
    /// </summary>
    private ConcurrentQueue<(ReadOnlyMemory<byte> Message, Func<Exception?, Task> CompletedCallback)>? _messageSendingQueue;
    private SemaphoreSlim? _messageSendingSignal;

    private QueueNodeWriter? _currentWriter;
    private readonly long? _updatesPerSecond;

    public StandbyController(LicensedDeviceChannel entity, long? updatesPerSecond = null)
    {
        Instance = entity;
        // A channel whose binding has no service is rejected with ArgumentException.
        Entity = entity.Binding.Service ?? throw new ArgumentException();
        _updatesPerSecond = updatesPerSecond;
    }

    /// <summary>
    /// Status update failures are logged as warnings and swallowed, so connection handling goes on.
    /// </summary>
    private async Task UpdateStatusAsync(int code, string reason)
    {
        try
        {
            await Instance.Status.UpdateAsync(code, reason);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            CodabixRuntimeLog.LogWarning("Exception on updating connection status: " + ex.Message);
            // just pass
        }
    }

    private sealed class WriteContext
    {
        public int index;
        public WriteBatch batch = null!;

        /// <summary>
        /// Contexts of one batch may finish concurrently, so the counter and the status slot are
        /// updated under the batch lock. Example: with expectedCount 3, the first two calls return
        /// early and the third runs the callback.
        /// </summary>
        public async Task FlushAsync(Exception? error)
        {
            lock (batch.lockObject)
            {
                batch.completedCount++;
                batch.statuses[index] = error == null
                    ? new CodabixNodeValueStatus()
                    : new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, error.Message);
            }

            if (batch.completedCount != batch.expectedCount)
            {
                return;
            }

            using (await batch.owner.Entity.LockWriteAsync())
            {
                // The InvokeCallback delegate is created once and cached on the batch.
                CodabixTaskFactory.WrapCallContextChange(batch.wrapAction ??= batch.InvokeCallback);
            }
        }
    }

    private sealed partial class WriteBatch
    {
        public object lockObject = null!;
        public int completedCount;
        public CodabixNodeValueStatus?[] statuses = null!;
        public int expectedCount;
        public StandbyController owner = null!;
        public Action<IReadOnlyList<CodabixNodeValueStatus?>> callback = null!;
        public Action? wrapAction;
    }

    private sealed partial class QueueNodeWriter : CodabixNodeWriter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Action<IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>> _prepareAction;

        public QueueNodeWriter(Action<IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>> action)
        {
            Guard.DenyNull(action, nameof(action));
            _prepareAction = action;
        }

        /// <summary>
        /// This turns the callback-style prepare action into a task. The task completes only when
        /// the action calls the result callback.
        /// </summary>
        public override Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(
            IReadOnlyList<CodabixWriteNodeValueTuple> values)
        {
            var source = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();
            GetPrepareAction()(values, result => source.SetResult(result));
            return source.Task;
        }
    }

    private static async Task ProcessMessageSendingQueueAsync(SemaphoreSlim signal,
        ConcurrentQueue<(ReadOnlyMemory<byte> Message, Func<Exception?, Task> CompletedCallback)> queue,
        CancellationToken cancellationToken, SocketConnection connection)
    {
        while (true)
        {
            await signal.WaitAsync();

            // If the semaphore is released while the queue is empty, TryDequeue fails and the loop
            // ends.
            if (!queue.TryDequeue(out var nextMessage))
            {
                break;
            }

            Exception? exception = null;
            try
            {
                // Once cancellation is requested, the remaining messages are still dequeued, and
                // each callback receives the cancellation exception.
                cancellationToken.ThrowIfCancellationRequested();
                await connection.WriteAsync(nextMessage.Message, cancellationToken);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                exception = ex;
            }

            // The callback runs outside the try block, so an exception thrown by it ends the loop.
            await nextMessage.CompletedCallback(exception);
        }
    }
}

[CodabixDevice("Socket Device")]
[CodabixEntity(Name = "Socket Device")]
[CodabixEntityIdentifier("66734E7B-9FFA-4978-8BBB-5CE8DF972975")]
internal sealed class SocketDevice : CodabixDevice<LicensedDeviceChannel>
{
    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        base.SaveCore(settings);

        // After the base save, ErrorMessages.Buffer is cast to a node path and applied as the
        // channels' attached item configuration.
        Channels.SetAttachedItemConfiguration(
            (CodabixNodePath)ErrorMessages.Buffer);
    }
}
