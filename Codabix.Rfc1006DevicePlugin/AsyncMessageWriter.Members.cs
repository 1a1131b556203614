using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lorvirix;

// The message pump over a connection: it connects (again, for the client and the server), hands each received message
// to the data handler, sends the queued messages one after the other and reports the connect and the close.
internal partial class AsyncMessageWriter
{
    /// <summary>Starts the pump: connected is called on each connection, data on each message, closed when a connection ends or fails.</summary>
    public void Start(CancellationHandlerAsync connected, DataHandlerAsync data, ExceptionHandlerAsync closed)
    {
        lock (_syncRoot)
        {
            if (_isStarted || _isDisposed)
                throw new InvalidOperationException("The writer is started or disposed.");

            _isStarted = true;
            _cancellationHandler = connected;
            _dataHandler = data;
            _exceptionHandler = closed;
            _pendingWrites = new ConcurrentQueue<(ReadOnlyMemory<byte>, bool, Func<Exception, ValueTask>)>();
            _writeSignal = new SemaphoreSlim(0);
            _sendLoopCancellation = new CancellationTokenSource();
            var token = _sendLoopCancellation.Token;
            _sendLoopTask = Task.Run(() => RunAsync(token));
        }
    }

    /// <summary>Queues a message; completed is called with null when it is sent, else with the error.</summary>
    public void Send(ReadOnlyMemory<byte> message, Func<Exception, ValueTask> completed)
    {
        lock (_syncRoot)
        {
            if (!_isStarted || _isStopping || _current == null)
            {
                _ = completed(new InvalidOperationException(StringTable.Get(1046594563)));
                return;
            }

            _pendingWrites.Enqueue((message, false, completed));
            _writeSignal.Release();
        }
    }

    public async ValueTask StopAsync()
    {
        Task task;
        lock (_syncRoot)
        {
            if (!_isStarted || _isStopping)
                return;

            _isStopping = true;
            _sendLoopCancellation.Cancel();
            task = _sendLoopTask;
        }

        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            LogWarning(ex);
        }

        await OnStoppedAsync().ConfigureAwait(false);
        _disposerTask = ClearStateAsync(Task.CompletedTask);
        await _disposerTask.ConfigureAwait(false);
    }

    protected virtual void Dispose(bool disposing)
    {
        lock (_syncRoot)
            _isDisposed = true;

        if (disposing && _isStarted && !_isStopping)
            StopAsync().AsTask().GetAwaiter().GetResult();
    }

    /// <summary>Gives the next connection; null when there is none to come.</summary>
    protected virtual ValueTask<FramedStream?> ConnectAsync(CancellationToken cancellation)
    {
        var stream = _connectedOnce ? null : _stream;
        _connectedOnce = true;
        return new ValueTask<FramedStream?>(stream);
    }

    /// <summary>Releases what the connect side holds (the server's listener).</summary>
    protected virtual ValueTask OnStoppedAsync() => default;

    /// <summary>Sets the wait (ms) before a pending write fails, -1 for none.</summary>
    private protected void SetWriteTimeout(int timeoutMilliseconds) => _timeoutMilliseconds = timeoutMilliseconds;

    /// <summary>Logs an error no caller can take.</summary>
    internal static void LogWarning(Exception error) => Codabix.CodabixRuntimeLog.LogWarning("RFC-1006: " + error.Message);

    private FramedStream _current;
    private bool _connectedOnce;

    private async Task RunAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            FramedStream stream;
            try
            {
                stream = await ConnectAsync(token).ConfigureAwait(false);
            }
            catch (Exception ex) when (!token.IsCancellationRequested && ex.CanCatch())
            {
                await _exceptionHandler(ex, token).ConfigureAwait(false);
                continue;
            }
            catch (OperationCanceledException)
            {
                return;
            }

            if (stream == null)
                return;

            Exception error = null;
            using (var connection = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                lock (_syncRoot)
                    _current = stream;

                await _cancellationHandler(token).ConfigureAwait(false);
                var receive = ReceiveLoopAsync(stream, connection.Token);
                var send = SendLoopAsync(stream, connection.Token);
                var ended = await Task.WhenAny(receive, send).ConfigureAwait(false);
                error = ended.Exception?.InnerException;
                connection.Cancel();
                lock (_syncRoot)
                    _current = null;

                try
                {
                    await Task.WhenAll(receive, send).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // the first end's error is the one reported
                }
            }

            await stream.DisposeAsync().ConfigureAwait(false);
            FailPendingWrites();
            if (token.IsCancellationRequested)
                error = null;

            await _exceptionHandler(error ?? new EndOfStreamException(StringTable.Get(1046594563)), token).ConfigureAwait(false);
        }
    }

    private async Task ReceiveLoopAsync(FramedStream stream, CancellationToken token)
    {
        var buffer = new byte[8192];
        var message = new List<byte>();
        while (true)
        {
            var result = await stream.ReceiveAsync(buffer, token).ConfigureAwait(false);
            if (result.Kind == FrameKind.Close)
                return;

            message.AddRange(new ReadOnlySpan<byte>(buffer, 0, result.Count));
            if (result.EndOfMessage)
            {
                await _dataHandler(message.ToArray(), token).ConfigureAwait(false);
                message.Clear();
            }
        }
    }

    private async Task SendLoopAsync(FramedStream stream, CancellationToken token)
    {
        while (true)
        {
            await _writeSignal.WaitAsync(token).ConfigureAwait(false);
            if (!_pendingWrites.TryDequeue(out var write))
                continue;

            try
            {
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
                if (_timeoutMilliseconds >= 0)
                    timeout.CancelAfter(_timeoutMilliseconds);

                await stream.SendAsync(write.message, timeout.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await write.action(ex).ConfigureAwait(false);
                throw;
            }

            await write.action(null).ConfigureAwait(false);
        }
    }

    private void FailPendingWrites()
    {
        while (_pendingWrites.TryDequeue(out var write))
            _ = write.action(new InvalidOperationException(StringTable.Get(1046594563)));
    }
}
