using System.Net;
using System.Net.Security;
using System.Net.Sockets;

// The TCP connection of a channel: reading and writing with the timeouts of the settings, TLS and the socket's keep-alive.
partial class SocketConnection
{
    public EndPoint? RemoteEndPoint => this.client.Client.RemoteEndPoint;

    public Task WriteAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken) =>
        this.RunWithTimeoutAsync(async token => await this.stream.WriteAsync(data, token), this.settings.GetTransmitTimeout(), cancellationToken);

    /// <summary>Reads what has arrived into the buffer: the count of bytes read (0 when the peer closed the connection).</summary>
    public Task<int> ReadOnceAsync(byte[] buffer, CancellationToken cancellationToken) =>
        RunWithTimeoutAsync(async token => await this.stream.ReadAsync(buffer, token), this.settings.GetReceiveTimeout(), cancellationToken);

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.stream?.Dispose();
            this.client.Dispose();
        }
    }

    partial class AuthContext
    {
        public Task AuthenticateAsync(CancellationToken cancellationToken) =>
            this.Ssl.AuthenticateAsClientAsync(new SslClientAuthenticationOptions { TargetHost = this.Connection.settings.GetHost() }, cancellationToken);
    }
}

internal static class SocketConfiguration
{
    /// <summary>Lets the socket find a dead peer: TCP keep-alive after the timeout, repeated at the retry timeout.</summary>
    public static void Apply(Socket socket, TimeoutDefaults defaults)
    {
        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
        socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, defaults.TimeoutInSeconds ?? 15);
        socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, defaults.RetryTimeoutInSeconds ?? 3);
        if (defaults.RetryCountSpecified)
        {
            socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveRetryCount, defaults.RetryCount!.Value);
        }
    }
}

partial class TimeoutDefaults
{
    public int? TimeoutInSeconds { get => _timeoutInSeconds; init => _timeoutInSeconds = value; }

    public int? RetryTimeoutInSeconds { get => _retryTimeoutInSeconds; init => _retryTimeoutInSeconds = value; }

    public int? RetryCount { get => _retryCount; init => (_retryCount, _retryCountSpecified) = (value, value != null); }

    public bool RetryCountSpecified => _retryCountSpecified;
}

partial class ChannelLifetime
{
    /// <summary>Takes the connection that data is sent on (null: none).</summary>
    public void Reset(SocketConnection? connection)
    {
        lock (_lock)
        {
            _connection = connection;
        }
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            Reset(null);
        }
    }
}
