/*
 * Transmit choice for the TransmitFunction setting, whose default is SendMessage.
 */
namespace Codabix.AklanDevicePlugin;

internal enum AklanTransmitFunction
{
    SendMessage = 0,
    SendDataRequest = 1,
}
