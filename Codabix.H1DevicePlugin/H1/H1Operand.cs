/*
 * Operand sizes, each valued as an ASCII letter byte; DWord shares 'D' with DataBlock.
 */
namespace Codabix.H1DevicePlugin.H1
{
    enum H1Operand
    {
        Bit = (byte)'X',
        Byte = (byte)'B',
        Word = (byte)'W',
        DWord = (byte)'D',
        HighWordByte = (byte)'L',
        LowWordByte = (byte)'R',
    }
}
