// Stand-in for the maker's OPC UA SDK (Opc.UaFx), which no package registry serves.
// It holds only the types and members the callers in this checkout use; it does not implement OPC UA.
// The engine uses it only to pin the OPC UA server type (CodabixEngine.OpcServerPin).

namespace Opc.UaFx.Server
{
    /// <summary>
    /// Stand-in for the OPC UA server class of the SDK.
    /// </summary>
    public class OpcServer
    {
    }
}
