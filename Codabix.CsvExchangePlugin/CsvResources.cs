using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal sealed class CsvResources
{
    private static ResourceManager? resourceManager;
    private static CultureInfo? resourceCulture;

    internal static ResourceManager ResourceManager =>
        resourceManager ??= new ResourceManager(typeof(CsvResources).FullName!, typeof(CsvResources).Assembly);

    internal static CultureInfo? Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }
}
