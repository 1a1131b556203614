// The module services keep their modules as the folder nodes below the system nodes of CodabixSystemNodeIdentifiers.

internal sealed partial class DeviceService
{
    public DeviceService()
        : base(Codabix.CodabixSystemNodeIdentifiers.DevicesNode)
    {
    }
}

internal sealed partial class ExtensionService
{
    public ExtensionService()
        : base(Codabix.CodabixSystemNodeIdentifiers.ExtensionsNode)
    {
    }
}

internal sealed partial class ExchangeService
{
    public ExchangeService()
        : base(Codabix.CodabixSystemNodeIdentifiers.ExchangeNode)
    {
    }
}

internal sealed partial class InterfaceManager
{
    public InterfaceManager()
        : base(Codabix.CodabixSystemNodeIdentifiers.InterfacesNode)
    {
    }
}
