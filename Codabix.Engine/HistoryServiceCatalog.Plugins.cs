using System;
using Codabix.Engine;
using Codabix.Plugin;
using Lorvirix.Licensing;

/// <summary>
/// The catalog of the plugin service: it runs the plugin manager. <c>name</c> is the plugin store directory (where the plugin
/// assemblies are), <c>path</c> the project's plugin data directory, <c>context</c> the engine licence and <c>state</c> its lock;
/// <c>isEnabled</c> is the grace flag handed to the plugins: set when the engine licence check failed at start
/// (CodabixEngine.StartEngine passes <c>licenseError != null</c>), so that the plugins run in the licence grace period.
/// </summary>
internal sealed partial class HistoryServiceCatalog
{
    internal static HistoryServiceCatalog Create(string name, string path, Action callback, LicenseManager context, object state, bool isEnabled)
    {
        return new HistoryServiceCatalog(name, path, callback, context, state, isEnabled);
    }

    protected override void StartServices(Action<string> debug)
    {
        Codabix.LicenseModel.CodabixProductOptions productOptions;

        lock (this.state)
        {
            productOptions = this.context.GetModelProvider();
        }

        CodabixPluginManager.ServiceProvider = CodabixEngine.GetServiceHost();

        try
        {
            CodabixPluginManager.Start(this.name, this.path, this.callback, productOptions, this.isEnabled, this.GetPluginLicenseCodeData, debug);
        }
        catch
        {
            CodabixPluginManager.ServiceProvider = null;
            throw;
        }
    }

    protected override void StopServices(Action<string> debug)
    {
        CodabixPluginManager.Stop(debug);

        CodabixPluginManager.ServiceProvider = null;
    }

    private LicenseCodeData? GetPluginLicenseCodeData(string productOption, Func<bool, LicenseCodeParameters> codeParametersProvider)
    {
        lock (this.state)
        {
            return this.context.GetPluginLicenseCodeData(productOption, codeParametersProvider);
        }
    }
}
