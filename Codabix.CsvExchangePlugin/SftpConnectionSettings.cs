/*
 * Host, user name and password for an SSH.NET SFTP client, stored as given without checks.
 */
using Renci.SshNet;

internal sealed partial class SftpConnectionSettings : LazySshClient<SftpClient>
{
    private readonly string _host;
    private readonly string _userName;
    private readonly string _password;

    public SftpConnectionSettings(string host, string userName, string password)
    {
        _host = host;
        _userName = userName;
        _password = password;
    }
}
