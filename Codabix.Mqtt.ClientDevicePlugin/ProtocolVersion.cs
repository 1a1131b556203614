/*
 * Declares the MQTT protocol versions a client can use, with attributes that publish each value
 * under a stable name, display text and description in the host's type system.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Codabix.EntityModel;
using Codabix.EntityModel.Defenition;
using Codabix.EntityModel.Modules.Device.Types;

namespace Codabix.Mqtt.ClientDevicePlugin
{
    [CodabixType(
            Name = "MqttProtocolVersion",
            DisplayName = "MQTT Protocol Version",
            Description = "Specifies how a broker have to priories, handle and repsond to client requests.")]
    internal enum ProtocolVersion
    {
        [CodabixTypeValue(
            Name = "V310",
            DisplayName = "v3.1.0",
            Description = "IBM and Eurotech specification.")]
        V310 = 3,
        [CodabixTypeValue(
            Name = "V311",
            DisplayName = "v3.1.1",
            Description = "OASIS Standard specification.")]
        V311 = 4,
        [CodabixTypeValue(
            Name = "V500",
            DisplayName = "v5.0.0 (latest)",
            Description = "OASIS Standard specification.")]
        V500 = 5,
    }
}
