/// <summary>
/// The strings of the node store, the tree nodes and the node lock sessions (area "nodes").
/// </summary>
internal static partial class StringTable
{
    private static readonly (int, string)[] NodeStrings =
    {
        // Global identifiers of NodeStore (NodeGuidAlpha .. NodeGuidDelta)
        (-1202440219, "8d1e0f5a-6b2c-4e71-9a3d-2f4b5c6d7e81"),
        (-1202440306, "3c9a7b12-d4e5-4f60-8a1b-9c2d3e4f5a62"),
        (-1202440261, "e5f60718-293a-4b4c-9d5e-6f708192a3b4"),
        (-1202440092, "71829304-a5b6-4c7d-8e9f-a0b1c2d3e4f5"),

        // System nodes (name, description)
        (-1202440175, "System"),
        (-1202440164, "System nodes of CODABIX"),
        (-1202369241, "Nodes"),
        (-1202439962, "The root node of the node tree"),
        (-1202440049, "Devices"),
        (-1202440035, "The nodes of the device plugins"),
        (-1202439864, "Exchange"),
        (-1202439847, "The nodes of the data exchange plugins"),
        (-1202368699, "Interfaces"),
        (-1202439934, "The nodes of the interface plugins"),
        (-1202439895, "Extensions"),
        (-1202439880, "The nodes of the extension plugins"),
        (-1202439708, "Plugins"),
        (-1202439694, "The nodes of the plugins"),
        (-1202439788, "Environment"),
        (-1202439770, "Information about the environment CODABIX runs in"),

        // Argument folders of command nodes
        (-1202370247, "InputArguments"),
        (-1202370112, "OutputArguments"),

        // Parameter names
        (-1202369220, "nodes"),
        (-1202443982, "callback"),
        (-1202443540, "subscription"),
        (-1202330271, "command"),
        (-1202337705, "converter"),
        (-1202337757, "reader"),
        (-1202337565, "writer"),

        // Node lock session messages
        (-1202444451, "ExecuteNodeCommandsAsync cannot be called from a read or write callback."),
        (-1202444295, "ExecuteAsync cannot be called from a read or write callback."),
        (-1202444354, "ExecuteAsync cannot be called while a node event is raised; use ScheduleAction instead."),
        (-1202443926, "ReadNodeValues cannot be called from a read or write callback."),
        (-1202444498, "ReadNodeValuesAsync cannot be called from a read or write callback."),
        (-1202443837, "WriteNodeValues cannot be called from a read or write callback."),
        (-1202444165, "WriteNodeValuesAsync cannot be called from a read or write callback."),
        (-1202443894, "Node values cannot be read while a node event is raised; use ScheduleAction instead."),
        (-1202443710, "The value of a node that has been removed from the node tree cannot be read."),
        (-1202443653, "A node that has been removed from the node tree cannot be subscribed: "),
        (-1202443741, "The node does not belong to "),
        (-1202443577, "A node of type "),
        (-1202375086, " cannot be subscribed: "),
        (-1202443647, "The subscription is not active."),
        (-1202443606, "The subscription belongs to another node service."),
        (-1202443422, "The command node '"),
        (-1202387378, "' was not found."),
        (-1202443506, "The node is not a command node."),
        (-1202445640, "None of the commands of the node could execute it."),
        (-1202445457, "The output arguments of a node command could not be written together; they are written one by one."),
        (-1202445350, "The output argument '"),
        (-1202445431, "' of a node command could not be written: "),

        // Tree node messages
        (-1202337885, "A command cannot be registered on a node that has been removed from the node tree."),
        (-1202337689, "A value converter cannot be registered on a node that has been removed from the node tree."),
        (-1202337746, "A node reader cannot be registered on a node that has been removed from the node tree."),
        (-1202337554, "A node writer cannot be registered on a node that has been removed from the node tree."),
        (-1202337416, "Root"),
        (-1202329251, "Node "),
        (-1202337423, ": "),
    };
}
