namespace Codabix
{
    public enum CodabixNodeType
    {
        Folder = 0,
        Directory = 1,
        Method = 2,
        File = 100,
        Value = 1000,

        // Names under which callers use the same node types.
        Undefined = Folder,
        Unknown = Folder,
        Branch = Folder,
        Object = Folder,
        Structure = Folder,
        List = Folder,
        Array = Folder,
        Generic = Folder,
        GenericType = Folder,
        Code = Folder,
        Command = Method,
        Operation = Method,
        Leaf = Value,
        Variable = Value,
        Field = Value,
        Cell = Value,
        ChannelValue = Value,
        Argument = Value,
        Parameter = Value,
    }
}

namespace Codabix
{
    public static class CodabixNodeTypeExtensions
    {
        /// <summary>
        /// Returns whether nodes of this type hold children instead of a value.
        /// </summary>
        public static bool IsFolderNode(this CodabixNodeType type) =>
            type == CodabixNodeType.Folder || type == CodabixNodeType.Directory;
    }
}
