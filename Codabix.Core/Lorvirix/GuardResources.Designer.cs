namespace Lorvirix;

using System.Resources;
using System.Globalization;
using System.ComponentModel;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.Reflection;
using Lorvirix.Resources;

/// <summary>
/// Provides strongly typed resource strings.
/// </summary>
[Obfuscation(StripAfterObfuscation = false)]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode()]
internal class GuardResources
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    /// <summary>
    /// Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
        get
        {
            resourceMan ??= PackageResources.CreateManager<GuardResources>(ResourceContext.Get(), "Lorvirix.Resources.GuardResources");
            return resourceMan;
        }
    }

    /// <summary>
    /// Gets or sets the culture to be used with the resource manager.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }

    internal static string StringIsEmpty =>
        ResourceManager.GetString("StringIsEmpty", resourceCulture);
}
