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
        Full = 4,

        // Names under which callers ask for the same levels.

        /// <summary>
        /// Same as <see cref="None"/>: no file access at all.
        /// </summary>
        Denied = None,

        /// <summary>
        /// Same as <see cref="Normal"/>: the project's default directories plus the user permissions
        /// (not counted as dangerous by the project settings).
        /// </summary>
        Database = Normal,

        /// <summary>
        /// Same as <see cref="Maximum"/>: the whole file system, restricted by the user permissions.
        /// </summary>
        SuperUser = Maximum,

        /// <summary>
        /// Same as <see cref="Full"/>: the whole file system, user permissions are not applied.
        /// </summary>
        Administrator = Full,

        // The names of the settings dialog, in the order of its list (None, Minimum, Normal, Maximum, Full).
        ReadAccess = Minimum,

        WriteAccess = Normal,

        ReadWriteAccess = Maximum,

        FullAccess = Full
    }
}
