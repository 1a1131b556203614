namespace Codabix
{
    public enum CodabixNodeType
    {
        Folder = 0,
        Directory = 1,
        Method = 2,
        File = 100,
        Value = 1000,
    }
}
