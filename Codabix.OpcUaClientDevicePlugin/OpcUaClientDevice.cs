using System.Reflection;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;

[CodabixDevice("OPC UA Client Device")]
[CodabixEntity(Name = "OPC UA Client Device")]
[CodabixEntityIdentifier("54E49564-55E0-4F4B-9AB0-E25202CB4319")]
internal sealed class OpcUaClientDevice : CodabixDevice<OpcClientChannel>
{
    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        base.SaveCore(settings);
        // The path is given as two segments, ConfigurationData then ItemPath, wrapped in a
        // one-element array.
        Channels.SetAttachedItemConfiguration(new[] { new CodabixNodePath(new[] { "ConfigurationData", "ItemPath" }) });
    }

    protected override bool StartCore()
    {
        var result = base.StartCore();

        Status.Update(100, $"{Name} v{Assembly.GetExecutingAssembly().GetName().Version} by {Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCompanyAttribute>()?.Company} ({Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright})");

        return result;
    }
}
