using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace Codabix.Security;

/// <summary>
/// Runs code with the credentials of a <see cref="CodabixFileAccessPermission"/> for the network (Windows only):
/// a new-credentials logon, so that remote shares are accessed as that user while local access stays unchanged.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class NetworkShareConnection
{
    const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
    const int LOGON32_PROVIDER_WINNT50 = 3;

    readonly string userName;
    readonly string password;
    readonly string? domain;

    public NetworkShareConnection(string userName, string password, string? domain)
    {
        this.userName = userName;
        this.password = password;
        this.domain = domain;
    }

    public void Run(Action action)
    {
        if (!LogonUser(userName, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out var token))
            throw new Win32Exception(Marshal.GetLastWin32Error());

        using (token)
            WindowsIdentity.RunImpersonated(token, action);
    }

    [DllImport("advapi32.dll", EntryPoint = "LogonUserW", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern bool LogonUser(string lpszUsername, string? lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out SafeAccessTokenHandle phToken);
}
