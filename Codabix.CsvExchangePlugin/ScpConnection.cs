/*
 * Keeps the SCP server, user and password for the lazily connecting base client. The base class
 * creates and connects a client through CreateClient on the first GetClient after Activate, and
 * replaces it once it reports itself disconnected.
 */
using Renci.SshNet;

/// <summary>
/// Implements scp file server client.
/// </summary>
internal sealed partial class ScpConnection : LazySshClient<ScpClient>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly string Server;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly string Username;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly string Password;

    public ScpConnection(string server, string username, string password)
    {
        Server = server;
        Username = username;
        Password = password;
    }
}
