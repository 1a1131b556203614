using System;
using System.IO;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Jurassic;

// A WebSocket connection of a script: send and receive text messages (one operation of each kind at a time), close.
internal sealed partial class WebSocketSession
{
    private const uint SendMask = 1;

    private const uint ReceiveMask = 2;

    public object SendAsync(byte[] payload)
    {
        var state = new SendState { Session = this, Payload = payload, IsText = true };
        deferredAction.Register(SendMask);
        deferredAction.ActiveMask |= SendMask;
        return runtime.CreatePromise(state.RunAsync);
    }

    public object ReceiveAsync(int? limit)
    {
        var state = new ReceiveState { Session = this, Limit = limit };
        deferredAction.Register(ReceiveMask);
        deferredAction.ActiveMask |= ReceiveMask;
        return runtime.CreatePromise(state.RunAsync, value => value ?? Null.Value);
    }

    public async Task CloseAsync()
    {
        try
        {
            if (webSocket.State == WebSocketState.Open || webSocket.State == WebSocketState.CloseReceived)
            {
                await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, outerCancellation.Token);
            }
        }
        catch (Exception ex) when (ex is WebSocketException or OperationCanceledException or ObjectDisposedException)
        {
        }
        finally
        {
            Dispose();
        }
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            outerCancellation.Cancel();
            reader?.Dispose();
            webSocket.Dispose();
            innerCancellation.Dispose();
            outerCancellation.Dispose();
        }
    }

    private sealed partial class ReceiveState
    {
        public Task<object> RunAsync()
        {
            var machine = new ReceiveAsyncStateMachine { context = this, builder = AsyncTaskMethodBuilder<object>.Create(), state = -1 };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        internal partial struct ReceiveAsyncStateMachine
        {
            /// <summary>Reads the next text message (null when the peer closed the connection).</summary>
            void IAsyncStateMachine.MoveNext()
            {
                WebSocketSession session = context.Session;
                object result;
                try
                {
                    if (state != 1)
                    {
                        messageText = new StringBuilder();
                        charBuffer = new char[4096];
                        session.reader = new StreamReader(new WebSocketReadStream(session.webSocket, false), Encoding.UTF8, false, 4096, false);
                    }
                    while (true)
                    {
                        ValueTaskAwaiter<int> awaiter;
                        if (state != 1)
                        {
                            awaiter = session.reader.ReadAsync(charBuffer.AsMemory(), session.innerCancellation.Token).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                state = 1;
                                readAwaiter = awaiter;
                                builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = readAwaiter;
                            readAwaiter = default;
                            state = -1;
                        }
                        readCount = awaiter.GetResult();
                        if (readCount == 0)
                        {
                            break;
                        }
                        totalBytes += readCount;
                        if (context.Limit is int limit && totalBytes > limit)
                        {
                            throw new InvalidDataException("The message is longer than " + limit + " characters.");
                        }
                        messageText.Append(charBuffer, 0, readCount);
                    }
                    result = session.webSocket.State == WebSocketState.CloseReceived && messageText.Length == 0 ? null : messageText.ToString();
                }
                catch (Exception exception)
                {
                    state = -2;
                    session.deferredAction.ActiveMask &= ~ReceiveMask;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                session.deferredAction.ActiveMask &= ~ReceiveMask;
                builder.SetResult(result);
            }
        }
    }

    private sealed partial class SendState
    {
        public Task<Undefined> RunAsync()
        {
            var machine = new SendAsyncStateMachine { context = this, builder = AsyncTaskMethodBuilder<Undefined>.Create(), state = -1 };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        internal partial struct SendAsyncStateMachine
        {
            /// <summary>Sends the payload as one message.</summary>
            void IAsyncStateMachine.MoveNext()
            {
                WebSocketSession session = context.Session;
                try
                {
                    ValueTaskAwaiter awaiter;
                    if (state != 0)
                    {
                        awaiter = session.webSocket.SendAsync(context.Payload.AsMemory(), context.IsText ? WebSocketMessageType.Text : WebSocketMessageType.Binary, true, session.innerCancellation.Token).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            state = 0;
                            sendAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = sendAwaiter;
                        sendAwaiter = default;
                        state = -1;
                    }
                    awaiter.GetResult();
                }
                catch (Exception exception)
                {
                    state = -2;
                    session.deferredAction.ActiveMask &= ~SendMask;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                session.deferredAction.ActiveMask &= ~SendMask;
                builder.SetResult(Undefined.Value);
            }
        }
    }
}
