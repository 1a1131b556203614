using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// A message channel (base of <see cref="WebSocketChannel"/>): whole messages are read with
/// <see cref="ReadHeaderAsync"/>; messages to send are queued with <see cref="Write(string, bool)"/> and sent one after
/// the other by the send loop that <see cref="RunAsync"/> runs beside the caller's receive loop.
/// The derived class moves the bytes (it overrides <see cref="ReceiveAsync"/>, <see cref="SendAsync"/>, <see cref="CloseAsync"/>).
/// </summary>
internal abstract class AsyncBufferedWriter
{
    private readonly bool canRead;
    private readonly bool canWrite;

    private readonly object writeLock = new object();
    private readonly Queue<(ReadOnlyMemory<byte>? Data, bool IsBinary)> writeQueue = new Queue<(ReadOnlyMemory<byte>? Data, bool IsBinary)>();
    private readonly SemaphoreSlim writeSignal = new SemaphoreSlim(0);
    private TaskCompletionSource? flushCompletion;
    private bool isSending;
    private bool writeCompleted;

    /// <summary>The buffer that collects the chunks of a received message.</summary>
    private byte[]? receiveBuffer;

    protected AsyncBufferedWriter(bool canRead, bool canWrite)
    {
        this.canRead = canRead;
        this.canWrite = canWrite;
    }

    /// <summary>
    /// Receives the next chunk (at most <paramref name="requestedLength"/> bytes, -1 for as many as fit the buffer);
    /// <see langword="null"/> when the other side has closed the connection. The chunk's memory is valid until the next call.
    /// </summary>
    public virtual Task<PayloadBuffer?> ReceiveAsync(int requestedLength, CancellationToken cancellationToken) => throw new NotSupportedException();

    /// <summary>
    /// Sends one message (a text message if <paramref name="isText"/> is set, otherwise a binary one).
    /// </summary>
    public virtual ValueTask SendAsync(Memory<byte> data, bool isText, CancellationToken cancellationToken) => throw new NotSupportedException();

    /// <summary>
    /// Closes the sending side of the connection.
    /// </summary>
    public virtual ValueTask CloseAsync(CancellationToken cancellationToken) => default;

    /// <summary>
    /// Reads the next whole message (its chunks joined); <see langword="null"/> when the connection has been closed.
    /// The message's memory stays valid until the next read; after <see cref="ResetReceive"/> the next read uses a new buffer.
    /// </summary>
    /// <param name="maximumLength">The maximum length of a message in bytes.</param>
    /// <param name="cancellationToken">Cancels the read.</param>
    public async Task<PayloadBuffer?> ReadHeaderAsync(int maximumLength, CancellationToken cancellationToken)
    {
        if (!this.canRead)
            throw new NotSupportedException();

        int length = 0;
        while (true)
        {
            PayloadBuffer? received = await this.ReceiveAsync(-1, cancellationToken).ConfigureAwait(false);
            if (!received.HasValue)
                return null;

            var chunk = received.Value;
            var data = chunk.GetMemory();
            if (length + data.Length > maximumLength)
                throw new InvalidDataException($"The message exceeds the maximum length of {maximumLength} bytes.");

            if (this.receiveBuffer == null || this.receiveBuffer.Length < length + data.Length)
            {
                var newBuffer = new byte[Math.Min(maximumLength, Math.Max(length + data.Length, (this.receiveBuffer?.Length ?? 4096) * 2))];
                if (this.receiveBuffer != null)
                    this.receiveBuffer.AsSpan(0, length).CopyTo(newBuffer);
                this.receiveBuffer = newBuffer;
            }

            data.Span.CopyTo(this.receiveBuffer.AsSpan(length));
            length += data.Length;

            var flags = chunk.GetFlags();
            if ((flags & ChunkFlags.EndOfMessage) != 0)
                return new PayloadBuffer(this.receiveBuffer.AsMemory(0, length), flags & ~ChunkFlags.EndOfMessage);
        }
    }

    /// <summary>
    /// Lets the next read use a new buffer, so that the message last read stays intact while it is processed.
    /// </summary>
    public void ResetReceive()
    {
        this.receiveBuffer = null;
    }

    /// <summary>
    /// Queues a message to send; <see langword="null"/> closes the connection after the messages queued before.
    /// </summary>
    public void Write(Memory<byte>? data, bool isBinary)
    {
        if (!this.canWrite)
            throw new NotSupportedException();

        lock (this.writeLock)
        {
            if (this.writeCompleted)
                return;

            this.writeQueue.Enqueue(((ReadOnlyMemory<byte>?)data, isBinary));
            if (!data.HasValue)
                this.writeCompleted = true;
        }

        this.writeSignal.Release();
    }

    /// <summary>
    /// Queues a text (UTF-8) message to send.
    /// </summary>
    public void Write(string text, bool isBinary)
    {
        this.Write(text == null ? null : new Memory<byte>(Encoding.UTF8.GetBytes(text)), isBinary);
    }

    /// <summary>
    /// Waits until the messages queued so far have been sent (or the channel has stopped sending).
    /// </summary>
    public ValueTask FlushAsync()
    {
        lock (this.writeLock)
        {
            if (this.writeQueue.Count == 0 && !this.isSending)
                return default;

            this.flushCompletion ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            return new ValueTask(this.flushCompletion.Task);
        }
    }

    /// <summary>
    /// Runs <paramref name="receiveLoop"/> and, beside it, the loop that sends the queued messages. When the receive
    /// loop ends, the messages queued until then are sent and the connection is closed.
    /// </summary>
    public async Task RunAsync(Func<CancellationToken, Task> receiveLoop, CancellationToken shutdownToken)
    {
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(shutdownToken);
        Task sendTask = this.canWrite ? this.SendLoopAsync(cancellation.Token) : Task.CompletedTask;

        try
        {
            await receiveLoop(cancellation.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // The connection was closed or the engine shuts down.
        }
        finally
        {
            if (this.canWrite)
            {
                lock (this.writeLock)
                {
                    if (!this.writeCompleted)
                    {
                        this.writeQueue.Enqueue((null, false));
                        this.writeCompleted = true;
                        this.writeSignal.Release();
                    }
                }
            }

            try
            {
                await sendTask.ConfigureAwait(false);
            }
            catch (Exception ex) when (Lorvirix.ExceptionExtensions.CanCatch(ex))
            {
                // The connection is gone; nothing more can be sent.
            }

            cancellation.Cancel();
        }
    }

    /// <summary>
    /// Same as <see cref="RunAsync"/>.
    /// </summary>
    public Task Run(Func<CancellationToken, Task> receiveLoop, CancellationToken shutdownToken) => this.RunAsync(receiveLoop, shutdownToken);

    private async Task SendLoopAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (true)
            {
                await this.writeSignal.WaitAsync(cancellationToken).ConfigureAwait(false);

                (ReadOnlyMemory<byte>? Data, bool IsBinary) item;
                lock (this.writeLock)
                {
                    item = this.writeQueue.Dequeue();
                    this.isSending = true;
                }

                if (!item.Data.HasValue)
                {
                    await this.CloseAsync(cancellationToken).ConfigureAwait(false);
                    break;
                }

                await this.SendAsync(System.Runtime.InteropServices.MemoryMarshal.AsMemory(item.Data.Value), !item.IsBinary, cancellationToken).ConfigureAwait(false);

                lock (this.writeLock)
                {
                    this.isSending = false;
                    if (this.writeQueue.Count == 0)
                    {
                        this.flushCompletion?.TrySetResult();
                        this.flushCompletion = null;
                    }
                }
            }
        }
        finally
        {
            lock (this.writeLock)
            {
                this.isSending = false;
                this.writeCompleted = true;
                this.writeQueue.Clear();
                this.flushCompletion?.TrySetResult();
                this.flushCompletion = null;
            }
        }
    }
}
