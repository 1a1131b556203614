/*
 * Message security modes for the channel: none, signing only, or signing and encryption.
 */
namespace Codabix.OpcUa.ClientDevicePlugin;

enum OpcClientDeviceChannelPolicyMode
{
    None = 0,

    Sign = 1,

    SignAndEncrypt = 2
}
