/*
 * Fixed assembly name and root namespace; PackageResources uses RootNamespace as its default.
 */
namespace Lorvirix;

internal static class ProjectProperties
{
    public static string AssemblyName => "ModbusLibNet";

    public static string RootNamespace => "ModbusLibNet";
}
