/*
 * Write modes; each member except Normal holds its own bit, 0x0001 to 0x0020.
 */
namespace Codabix
{
    public enum CodabixWriteNodeValueMode
    {
        Normal = 0x0000,
        FromDevice = 0x0001,
        Direct = 0x0002,
        Buffered = 0x0004,
        Combine = 0x0008,
        ThrowOnError = 0x0010,
        OverrideActive = 0x0020,
    }
}
