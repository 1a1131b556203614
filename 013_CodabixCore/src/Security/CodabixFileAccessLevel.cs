namespace Codabix.Security
{
    public enum CodabixFileAccessLevel
    {
        /// <summary>
        /// The file access level is not defined.
        /// </summary>
        None = 0,

        /// <summary>
        /// The file access level is the minimum.
        /// </summary>
        Minimum = 1,

        /// <summary>
        /// The file access level is the normal.
        /// </summary>
        Normal = 2,

        /// <summary>
        /// The file access level is at a maximum.
        /// </summary>
        Maximum = 3,

        /// <summary>
        /// The file access level is defined as full.
        /// </summary>
        Full = 4
    }
}
