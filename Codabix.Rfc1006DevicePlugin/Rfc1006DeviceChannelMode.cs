/*
 * Two-value mode choosing whether a channel acts as client or server.
 */
namespace Codabix.Rfc1006DevicePlugin
{
    internal enum Rfc1006DeviceChannelMode
    {
        Client,
        Server
    }
}
