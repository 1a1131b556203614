/*
 * Declares the ways the client can authenticate to a broker, with attributes that publish each
 * value under a stable name, display text and description in the host's type system.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Codabix.EntityModel;
using Codabix.EntityModel.Defenition;
using Codabix.EntityModel.Modules.Device.Types;

namespace Codabix.Mqtt.ClientDevicePlugin
{
    [CodabixType(
            Name = "MqttLoginType",
            DisplayName = "MQTT Login Type",
            Description = "Defines the credential information to use to authenticate.")]
    internal enum LoginType
    {
        [CodabixTypeValue(
            Name = "None",
            DisplayName = "None",
            Description = "No login credentials were supplied when connecting.")]
        None = 0,

        [CodabixTypeValue(
            Name = "UserPassword",
            DisplayName = "User + Password",
            Description = "A user name and password is supplied to the broker.")]
        UserPassword,

    }
}
