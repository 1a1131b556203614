namespace Codabix.Configuration
{
    public enum CodabixHistoryValueMode
    {
        Default = 0,
        TablePerNode = 1,

        // Names under which the engine uses the same modes (one table for all nodes / one table per node).
        Overall = Default,
        Individual = TablePerNode,
        PerNode = TablePerNode,
    }
}
