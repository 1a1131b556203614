/*
 * Declares the delivery guarantees a client can request for messages, with attributes that publish
 * each value under a stable name, display text and description in the host's type system.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Codabix.EntityModel;
using Codabix.EntityModel.Defenition;
using Codabix.EntityModel.Modules.Device.Types;

namespace Codabix.Mqtt.ClientDevicePlugin
{
    [CodabixType(
            Name = "MqttQualityOfService",
            DisplayName = "MQTT Quality of Service (QoS)",
            Description = "Specifies how a broker have to priories, handle and repsond to client requests.")]
    internal enum QualityOfService
    {
        [CodabixTypeValue(
            Name = "AtMostOnce",
            DisplayName = "At Most Once Delivery",
            Description = "The message is delivered according to the capabilities of the underlying network. No response is sent by the receiver and no retry is performed by the sender. The message arrives at the receiver either once or not at all.")]
        AtMostOnce = 0,
        [CodabixTypeValue(
            Name = "AtLeastOnce",
            DisplayName = "At Least Once Delivery",
            Description = "Ensures that the message arrives at the receiver at least once.")]
        AtLeastOnce = 1,

    }
}
