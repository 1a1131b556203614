/*
 * Names the H1 data area; its value is the ASCII letter cast to a byte.
 */
namespace Codabix.H1DevicePlugin.H1
{
    enum H1DataArea
    {
        DataBlock = (byte)'D',
    }
}
