/*
 * Non-Windows helper exposing a path formed by prefixing InstanceInfo.FullName with fixed text.
 */
using System.Diagnostics;
using System.Runtime.Versioning;

[UnsupportedOSPlatform("windows")]
internal static class
    ToolLocator
{
    public static readonly string ToolPath =
        "none" + InstanceInfo.FullName;
    
    private sealed class
        ProcessWrapper
    {
        public Process process;
    }
}
