namespace Codabix
{
    public enum CodabixWriteNodeValueMode
    {
        Normal = 0x0000,
        FromDevice = 0x0001,
        Direct = 0x0002,
    }
}
