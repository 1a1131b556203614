using System;

namespace Codabix
{
    /// <summary>
    /// This legacy type is only used for the obsolete notification API.
    /// </summary>
    [Obsolete(message: "This legacy type is only used for the obsolete notification API.")]
    public enum CodabixNodeValueCategory
    {
        /// <summary>
        /// Numbers are explicit, so reordering members leaves each member's value unchanged.
        /// </summary>
        None = 0,
        Info = 10,
        Service = 20,
        Warning = 40,
        Error = 50,
    }
}
