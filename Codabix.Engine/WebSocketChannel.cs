/*
 * Exposes a System.Net WebSocket through the AsyncBufferedWriter receive, send and close
 * operations. Received data lands in one chunk buffer that is allocated lazily and reused, and is
 * returned as a PayloadBuffer slice. Each slice is flagged as text or binary and, for the last
 * chunk, as end of message. A close frame gives null. Each send goes out as one complete message.
 */
using Lorvirix;

internal sealed class WebSocketChannel : AsyncBufferedWriter {
    private readonly System.Net.WebSockets.WebSocket _webSocket;

    public WebSocketChannel(System.Net.WebSockets.WebSocket webSocket, bool canRead, bool canWrite) : base(canRead, canWrite) {
        Guard.DenyNull(webSocket, nameof(webSocket), false);

        this._webSocket = webSocket;
    }

    /// <summary>The buffer the chunks are received into.</summary>
    private byte[]? _chunkBuffer;

    public override async System.Threading.Tasks.Task<PayloadBuffer?> ReceiveAsync(int requestedLength, System.Threading.CancellationToken cancellationToken) {
        // Allocated on the first receive and then reused, so a returned PayloadBuffer is
        // overwritten by the next receive.
        this._chunkBuffer ??= new byte[Codabix.Common.Constants.ReceiveBufferSize];

        // A value of -1 asks for the whole buffer; any other request is capped at the buffer size.
        // With a 4096-byte buffer, a request of 10000 reads at most 4096 bytes, while a request of
        // 100 reads at most 100.
        int length = requestedLength == -1 ? this._chunkBuffer.Length : System.Math.Min(requestedLength, this._chunkBuffer.Length);
        var result = await this._webSocket.ReceiveAsync(new System.Memory<byte>(this._chunkBuffer, 0, length), cancellationToken).ConfigureAwait(false);

        if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
            return null;

        // A message may arrive over several receives, and only its last chunk gets EndOfMessage.
        var flags = result.MessageType == System.Net.WebSockets.WebSocketMessageType.Text ? ChunkFlags.Text : ChunkFlags.Binary;
        if (result.EndOfMessage)
            flags |= ChunkFlags.EndOfMessage;

        // The slice covers only the result.Count bytes actually received, not the whole requested
        // length.
        return new PayloadBuffer(new System.Memory<byte>(this._chunkBuffer, 0, result.Count), flags);
    }

    public override async System.Threading.Tasks.ValueTask SendAsync(System.Memory<byte> data, bool isText, System.Threading.CancellationToken cancellationToken) {
        // The end-of-message argument is true, so each call sends a whole message in one frame
        // sequence.
        await this._webSocket.SendAsync(data, isText ? System.Net.WebSockets.WebSocketMessageType.Text : System.Net.WebSockets.WebSocketMessageType.Binary, true, cancellationToken).ConfigureAwait(false);
    }

    public override async System.Threading.Tasks.ValueTask CloseAsync(System.Threading.CancellationToken cancellationToken) {
        var state = this._webSocket.State;
        // A close frame is sent only in the Open or CloseReceived state; in any other state
        // nothing is sent. CloseOutputAsync does not wait for the peer's reply.
        if (state == System.Net.WebSockets.WebSocketState.Open || state == System.Net.WebSockets.WebSocketState.CloseReceived)
            await this._webSocket.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, null, cancellationToken).ConfigureAwait(false);
    }
}
