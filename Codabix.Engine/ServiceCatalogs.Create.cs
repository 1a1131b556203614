// The factories of the service catalogs that CodabixEngine.StartEngine hands to ServiceHost.Create.
// Catalogs with a singleton half return that instance; a catalog starts its services on Start and drops them on Stop,
// so the instance can be started again after the engine stopped.

internal sealed partial class NodeServiceCatalog
{
    internal static NodeServiceCatalog Create() => new NodeServiceCatalog();
}

internal sealed partial class CoreServiceCatalog
{
    internal static CoreServiceCatalog Create() => _Instance;
}

internal sealed partial class AlternateHandler
{
    internal static AlternateHandler Create() => AlternateInstance;
}

internal sealed partial class BackupServiceCatalog
{
    internal static BackupServiceCatalog Create() => defaultInstance;
}

internal sealed partial class DefaultDeserializer
{
    internal static DefaultDeserializer Create() => _Instance;
}

internal sealed partial class PassThroughHandler
{
    internal static PassThroughHandler Create() => PassThroughInstance;
}

internal sealed partial class DefaultServiceHost
{
    internal static DefaultServiceHost Create() => instance;
}
