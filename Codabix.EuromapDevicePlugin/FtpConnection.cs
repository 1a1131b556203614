/*
 * FTP-based resource provider that keeps host, port, user and password for a FluentFTP client,
 * which the constructor does not create.
 */
using FluentFTP;
using System.Diagnostics;
using Lorvirix;

/// <summary>
/// A resource provider based on FTP.
/// </summary>
internal sealed partial class FtpConnection : ResourceProvider
{
    /// <summary>
    /// Each field is hidden from debugger variable views, so credentials do not show there.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string m_host;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int m_port;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string m_user;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string m_password;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FtpClient m_ftpClient;

    public FtpConnection(string host, int port, string user, string password)
    {
        // Only the host is checked; user and password may be null.
        Guard.DenyNull(host, nameof(host));

        this.m_host = host;
        this.m_port = port;
        this.m_user = user;
        this.m_password = password;
    }
}
