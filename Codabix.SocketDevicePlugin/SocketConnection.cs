internal sealed partial class SocketConnection : global::System.IDisposable {
    /// <summary>
    /// Supplies the host, port and timeout for both the connect and the TLS handshake.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] private readonly global::ConnectionSettings.SettingsSnapshot settings;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] private readonly global::System.Net.Sockets.TcpClient client;
    /// <summary>
    /// Not set by the constructor. OpenAsync assigns the network stream, and a successful
    /// AuthenticateAsync replaces it with the SslStream that wraps it.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] private global::System.IO.Stream stream;
    /// <summary>
    /// Protected on a sealed class. In the code shown, instances are created only through
    /// OpenAsync.
    /// </summary>
    protected SocketConnection(global::System.Net.Sockets.TcpClient client, global::ConnectionSettings.SettingsSnapshot settings) {
        global::Lorvirix.Guard.DenyNull(client, global::StringCache.Get(-1569213052), false);
        global::Lorvirix.Guard.DenyNull(settings, global::StringCache.Get(-1569212940), false);
        this.client = client;
        this.settings = settings;
    }
    public void Dispose() {
        Dispose(true);
        global::System.GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Connects, applies socket configuration and takes the network stream, all under one timeout
    /// from settings. If any step fails or is cancelled, the TcpClient is disposed and the
    /// exception rethrown, so the caller never gets a half-built connection.
    /// </summary>
    public static async global::System.Threading.Tasks.Task<global::SocketConnection> OpenAsync(global::ConnectionSettings.SettingsSnapshot settings, global::System.Threading.CancellationToken cancellationToken) {
        string host = settings.GetHost();
        int port = settings.GetPort();
        global::System.Net.Sockets.TcpClient tcpClient = new global::System.Net.Sockets.TcpClient();
        global::SocketConnection connection = new global::SocketConnection(tcpClient, settings);
        try {
            await connection.RunWithTimeoutAsync(async token => await connection.client.ConnectAsync(host, port, token), settings.GetTimeout(), cancellationToken);
            global::SocketConfiguration.Apply(tcpClient.Client, new global::TimeoutDefaults());
            connection.stream = connection.client.GetStream();
        } catch {
            tcpClient.Dispose();
            throw;
        }
        return connection;
    }
    /// <summary>
    /// Must follow OpenAsync, because it wraps the current stream. It refuses a second call once
    /// the stream is already an SslStream. The stream is swapped only after a handshake that
    /// finishes within the timeout and yields a signed, encrypted session; any failure leaves the
    /// plain stream in place.
    /// </summary>
    public async global::System.Threading.Tasks.Task AuthenticateAsync(global::System.Threading.CancellationToken cancellationToken) {
        global::SocketConnection.AuthContext context = new global::SocketConnection.AuthContext();
        context.Connection = this;
        if (stream is global::System.Net.Security.SslStream) {
            throw new global::System.InvalidOperationException();
        }
        context.Ssl = new global::System.Net.Security.SslStream(stream);
        await RunWithTimeoutAsync(context.AuthenticateAsync, settings.GetTimeout(), cancellationToken);
        if (!context.Ssl.IsSigned || !context.Ssl.IsEncrypted) {
            throw new global::System.InvalidOperationException(global::StringCache.Get(-1569213013));
        }
        stream = context.Ssl;
    }
    /// <summary>
    /// Adapts an operation that returns no value to the generic overload by returning a dummy
    /// false, so one timeout implementation serves both.
    /// </summary>
    private global::System.Threading.Tasks.Task RunWithTimeoutAsync(global::System.Func<global::System.Threading.CancellationToken, global::System.Threading.Tasks.Task> operation, int timeout, global::System.Threading.CancellationToken cancellationToken) {
        return RunWithTimeoutAsync<bool>(async token => {
            await operation(token);
            return false;
        }, timeout, cancellationToken);
    }
    /// <summary>
    /// The timeout is in milliseconds. The linked token fires when the caller cancels or the
    /// timeout elapses, whichever comes first. With a timeout of 5000, the token signals after 5 s.
    /// The result is awaited inside the using blocks so both sources stay alive until the operation
    /// finishes. A timeout of -1 means no limit.
    /// </summary>
    private static async global::System.Threading.Tasks.Task<T> RunWithTimeoutAsync<T>(global::System.Func<global::System.Threading.CancellationToken, global::System.Threading.Tasks.Task<T>> operation, int timeout, global::System.Threading.CancellationToken cancellationToken) {
        using (global::System.Threading.CancellationTokenSource timeoutSource = new global::System.Threading.CancellationTokenSource(timeout)) {
            using (global::System.Threading.CancellationTokenSource linkedSource = global::System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token)) {
                return await operation(linkedSource.Token);
            }
        }
    }
    private sealed partial class AuthContext {
        /// <summary>
        /// Created over the plain stream before the handshake. It becomes the connection's stream
        /// only after the checks in AuthenticateAsync pass.
        /// </summary>
        public global::System.Net.Security.SslStream Ssl;
        public global::SocketConnection Connection;
    }
}
