using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal sealed class CsvMessages
{
    private static ResourceManager? resourceManager;
    private static CultureInfo? resourceCulture;

    internal static ResourceManager ResourceManager =>
        resourceManager ??= new ResourceManager(typeof(CsvMessages).FullName!, typeof(CsvMessages).Assembly);

    internal static CultureInfo? Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }
}
