using Codabix.EntityModel;

namespace Codabix.Rfc1006DevicePlugin
{
    /// <summary>
    /// The channel's data nodes: "Transmit" (a value written to it is sent as one message: text or bytes) and "Receive"
    /// (each received message, as text).
    /// </summary>
    [CodabixEntity(Name = "Nodes", KeyType = CodabixEntityKeyType.Name, Description = "The channel's transmit and receive nodes.")]
    sealed class v : CodabixEntityObject
    {
    }
}
