namespace Codabix.Webapp
{
    /// <summary>The actions (views) and keys of the configuration protocol the node configuration uses.</summary>
    internal static class Web
    {
        /// <summary>The node tree.</summary>
        public static readonly string ForTreeKey = StringTable.GetString2(-1202369103);

        /// <summary>The input view of a node (with the virtual properties of its parent's attached configuration).</summary>
        public static readonly string SelectedItemKey = StringTable.GetString2(-1202368348);

        /// <summary>The view that writes a new value.</summary>
        public static readonly string ForEditKey = StringTable.GetString2(-1202365413);

        /// <summary>The access view (ids, token, URL).</summary>
        public const string ForAccessKey = "access";

        /// <summary>Reads the values of a node (the request returns no records).</summary>
        public static readonly string ForLoadKey = StringTable.GetString2(-1202368393);

        /// <summary>The status text of a node without a value.</summary>
        public const string BadKey = "Bad";

        /// <summary>The key under which the new value of an array node names the URL of its value.</summary>
        public static readonly string ValueKeyName = StringTable.GetString2(-1202365397);
    }
}

namespace Codabix.Handlers.Configuration
{
    internal static class Customer
    {
        /// <summary>The REST interface of the engine (the node value route, see StringTable.Http.cs).</summary>
        internal static class Rest
        {
            public const string UrlPrefix = "/api?token=";
        }
    }
}
