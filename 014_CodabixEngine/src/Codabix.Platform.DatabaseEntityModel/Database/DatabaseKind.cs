namespace Codabix.Common
{
    public enum DatabaseKind : int
    {
        Main = 0,

        History = 1
    }
}
