using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace Lorvirix.Resources;

internal static class PackageResources
{
    public static ResourceManager CreateManager<T>(string? rootNamespace) where T : Component
    {
        if (!typeof(T).IsDefined(typeof(ObfuscationAttribute)))
        {
            throw new ArgumentException("The specified type '{0}' is marked for obfuscation. To resolve this exception, apply the 'System.Reflection.Obfuscation' attribute to 'false'.");
        }
        rootNamespace ??= ProjectProperties.RootNamespace;

        return new(typeof(T).FullName!, typeof(T).Assembly);
    }

    public static ResourceManager CreateManager<T>(string? rootNamespace, string baseName) where T : class
    {
        // Component subclasses must use the single-argument overload above.
        if (typeof(T).IsSubclassOf(typeof(Component)))
        {
            throw new ArgumentException("The specified type '{0}' is not a base type. To resolve this exception, use 'PackageResources.CreateManager<T>(string)' overload.");
        }

        if (!typeof(T).IsDefined(typeof(ObfuscationAttribute)))
        {
            throw new ArgumentException("The specified type '{0}' is marked for obfuscation. To resolve this exception, apply the 'System.Reflection.Obfuscation' attribute to 'false'.");
        }
        // Example: with rootNamespace null, baseName "Properties" and T named Strings, the base
        // name is "ModbusLibNet.Properties.Strings".
        rootNamespace ??= ProjectProperties.RootNamespace;

        return new($"{rootNamespace}.{baseName}.{typeof(T).Name}", typeof(T).Assembly);
    }
}
