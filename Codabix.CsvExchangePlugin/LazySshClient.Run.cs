using System;
using Renci.SshNet;

internal abstract partial class LazySshClient<T>
{
    /// <summary>
    /// Disconnects and drops the client (the next <see cref="GetClient"/> connects a new one).
    /// </summary>
    public void Reset()
    {
        var client = Client;
        Client = null;
        client?.Dispose();
    }

    /// <summary>
    /// The connection of a server setting "host" or "host:port" (port 22 when left out).
    /// </summary>
    protected static ConnectionInfo GetConnectionInfo(string server, string userName, string password, TimeSpan timeout)
    {
        string host = server;
        int port = 22;
        int colon = server.LastIndexOf(':');
        if (colon > 0 && server.IndexOf(':') == colon && int.TryParse(server.AsSpan(colon + 1), out int serverPort))
        {
            host = server[..colon];
            port = serverPort;
        }

        return new ConnectionInfo(host, port, userName, new PasswordAuthenticationMethod(userName, password)) { Timeout = timeout };
    }
}

internal sealed partial class SftpConnectionSettings
{
    protected override SftpClient CreateClient(TimeSpan timeout) => new SftpClient(GetConnectionInfo(_host, _userName, _password, timeout));
}

internal sealed partial class ScpConnection
{
    protected override ScpClient CreateClient(TimeSpan timeout) => new ScpClient(GetConnectionInfo(Server, Username, Password, timeout));
}
