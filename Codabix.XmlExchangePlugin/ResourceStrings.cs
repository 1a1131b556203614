/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
// StronglyTypedResourceBuilder создал класс с помощью такого средства, как ResGen
// или Visual Studio.
// Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
// с параметром /str или перestroеите свой проект VS.
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ResourceStrings {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    /// <summary>
    /// Both fields are static, so the cached manager and culture are shared by every caller in the
    /// process.
    /// </summary>
    private static global::System.Globalization.CultureInfo resourceCulture;
}
