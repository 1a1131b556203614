namespace Codabix
{
    public enum CodabixNodeValueStatusCode
    {
        Good = 0x00000000,
        Bad = unchecked((int)0x80000000),
    }
}
