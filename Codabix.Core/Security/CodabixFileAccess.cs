namespace Codabix.Security
{
    public enum CodabixFileAccess
    {
        /// <summary>
        /// Defines an access failure.
        /// </summary>
        Deny = 0,

        /// <summary>
        /// Defines an access confirmation.
        /// </summary>
        Allow = 1,

        // Names under which callers ask for the same values.

        /// <summary>
        /// Same as <see cref="Deny"/>: a matching permission revokes the access.
        /// </summary>
        None = Deny,

        /// <summary>
        /// Same as <see cref="Allow"/>.
        /// </summary>
        ReadOnly = Allow,

        /// <summary>
        /// Same as <see cref="Allow"/>.
        /// </summary>
        Write = Allow,

        /// <summary>
        /// Same as <see cref="Allow"/>.
        /// </summary>
        Full = Allow
    }
}
