using System.Net;
using Codabix.Security;

namespace BackupDialogs
{
    internal sealed partial class AccessSecurityWindow
    {
        private sealed partial class PermissionItem
        {
            private static string FormatValue(CodabixFileAccess? access) => access?.ToString() ?? string.Empty;

            private static string FormatValue(NetworkCredential? credential) =>
                credential is null ? string.Empty : string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;

            private static string FormatValue(string? value) => value ?? string.Empty;
        }
    }
}
