/*
 * Holds a FramedStream and a queue of outgoing messages, each with a disconnect flag and a
 * callback that takes an Exception, plus a semaphore, a cancellation source and a task for
 * sending. Shared fields change under _syncRoot. Async disposal awaits StopAsync first and then
 * disposes the stream. ClearStateAsync waits for a given task and only then releases the queue,
 * the signal and the cancellation source.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

internal partial class AsyncMessageWriter : IAsyncDisposable, IDisposable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object _syncRoot = new();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly FramedStream _stream;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private volatile int _maxBufferedBytes = 20971520;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private volatile int _timeoutMilliseconds = 5000;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isStarted;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Task _sendLoopTask;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CancellationTokenSource _sendLoopCancellation;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isDisposed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Task _disposerTask = Task.CompletedTask;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isStopping;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ConcurrentQueue<(ReadOnlyMemory<byte> message, bool disconnect, Func<Exception, ValueTask> action)> _pendingWrites;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SemaphoreSlim _writeSignal;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CancellationHandlerAsync _cancellationHandler;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DataHandlerAsync _dataHandler;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ExceptionHandlerAsync _exceptionHandler;

    public AsyncMessageWriter(FramedStream stream)
        : this()
    {
        Lorvirix.Guard.DenyNull(stream, StringTable.Get(1046595275), false);
        // The stream must already report a TPDU size; a stream whose GetTpduSize has no value is
        // rejected here.
        if (!stream.GetTpduSize().HasValue)
            throw new InvalidOperationException(StringTable.Get(1046595286));
        _stream = stream;
    }

    /// <summary>
    /// Leaves _stream null, which is why DisposeAsyncCore checks it before disposing.
    /// </summary>
    private protected AsyncMessageWriter()
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public virtual async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore();
        Dispose(false);
        GC.SuppressFinalize(this);
    }

    private async Task ClearStateAsync(Task pendingTask)
    {
        // Awaiting first means nothing still running can use the semaphore or token source after
        // they are disposed below.
        await pendingTask.ConfigureAwait(false);
        lock (_syncRoot)
        {
            _pendingWrites = null;
            _writeSignal.Dispose();
            _writeSignal = null;
            _sendLoopTask = null;
            _sendLoopCancellation.Dispose();
            _sendLoopCancellation = null;
        }
    }

    private async ValueTask DisposeAsyncCore()
    {
        // Stopping comes first so sending has ended before the stream is disposed.
        await StopAsync().ConfigureAwait(false);
        if (_stream != null)
            await _stream.DisposeAsync().ConfigureAwait(false);
    }
}
