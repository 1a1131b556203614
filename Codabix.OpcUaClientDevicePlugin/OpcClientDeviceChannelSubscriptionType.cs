/*
 * Chooses whether values arrive through an OPC subscription or by polling.
 */
namespace Codabix.OpcUa.ClientDevicePlugin;

enum OpcClientDeviceChannelSubscriptionType
{
    OpcSubscription,

    Polling
}
