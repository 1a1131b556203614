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
        Allow = 1
    }
}
