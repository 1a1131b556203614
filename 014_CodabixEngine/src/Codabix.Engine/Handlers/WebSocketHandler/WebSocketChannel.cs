using Lorvirix;

internal sealed class WebSocketChannel : AsyncBufferedWriter {
    private readonly System.Net.WebSockets.WebSocket _webSocket;

    public WebSocketChannel(System.Net.WebSockets.WebSocket webSocket, bool canRead, bool canWrite) : base(canRead, canWrite) {
        Guard.DenyNull(webSocket, nameof(webSocket), false);

        this._webSocket = webSocket;
    }
}
