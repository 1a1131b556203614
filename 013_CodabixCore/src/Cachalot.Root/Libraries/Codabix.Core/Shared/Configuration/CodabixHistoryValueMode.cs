namespace Codabix.Configuration
{
    public enum CodabixHistoryValueMode
    {
        Default = 0,
        TablePerNode = 1,
    }
}
