/*
 * Chooses how the channel authenticates: anonymously, with a user name and password, or with a
 * certificate.
 */
namespace Codabix.OpcUa.ClientDevicePlugin;

enum OpcClientDeviceChannelLoginType
{
    Anonymous,

    UserPassword,

    Certificate
}
