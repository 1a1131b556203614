/*
 * Security policy algorithms for the channel, with fixed integer values; no member has the value
 * 1.
 */
namespace Codabix.OpcUa.ClientDevicePlugin;

enum OpcClientDeviceChannelPolicyAlgorithm
{
    None = 0,

    Basic128Rsa15 = 2,

    Basic256 = 3,

    Basic256Sha256 = 4
}
