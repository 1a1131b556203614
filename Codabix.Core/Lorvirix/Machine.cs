using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace Lorvirix;

/// <summary>
/// The codes identifying the local machine, which a machine-locked license code must hold one of.
/// </summary>
/// <remarks>
/// A machine code is the SHA-256 hash of an identifier of the installed operating system:
/// the machine GUID on Windows, the systemd/D-Bus machine ID elsewhere; when the system offers none,
/// the machine's host name is used.
/// </remarks>
internal static class Machine
{
    /// <summary>
    /// Returns the codes of the local machine; a new list on every call.
    /// </summary>
    public static IEnumerable<byte[]> GetLocalMachineCodes()
    {
        var codes = new List<byte[]>();
        foreach (var identifier in GetMachineIdentifiers())
        {
            var code = SHA256.HashData(Encoding.UTF8.GetBytes(identifier));
            if (!codes.Any(c => c.AsSpan().SequenceEqual(code)))
            {
                codes.Add(code);
            }
        }

        if (codes.Count == 0)
        {
            codes.Add(SHA256.HashData(Encoding.UTF8.GetBytes(System.Environment.MachineName.ToUpperInvariant())));
        }

        return codes;
    }

    /// <summary>
    /// Returns whether <paramref name="machineCode"/> is one of the codes of the local machine;
    /// <see langword="true"/> when <paramref name="machineCode"/> is <see langword="null"/> (the license is not machine-locked).
    /// </summary>
    public static bool IsMachineCodeValid(byte[]? machineCode)
    {
        if (machineCode == null)
        {
            return true;
        }

        return GetLocalMachineCodes().Any(code => code.AsSpan().SequenceEqual(machineCode));
    }

    private static IEnumerable<string> GetMachineIdentifiers()
    {
        if (OperatingSystem.IsWindows())
        {
            var machineGuid = ReadWindowsMachineGuid();
            if (!string.IsNullOrWhiteSpace(machineGuid))
            {
                yield return machineGuid.Trim().ToLowerInvariant();
            }

            yield break;
        }

        foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
        {
            string? id = null;
            try
            {
                if (File.Exists(path))
                {
                    id = File.ReadAllText(path).Trim().ToLowerInvariant();
                }
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                id = null;
            }

            if (!string.IsNullOrEmpty(id))
            {
                yield return id;
            }
        }
    }

    [SupportedOSPlatform("windows")]
    private static string? ReadWindowsMachineGuid()
    {
        try
        {
            using var key = Microsoft.Win32.RegistryKey
                .OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64)
                .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            return key?.GetValue("MachineGuid") as string;
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            return null;
        }
    }
}
