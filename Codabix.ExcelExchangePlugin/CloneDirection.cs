namespace Codabix.ExcelExchangePlugin
{
    /// <summary>
    /// Represents the Clone direction variants.
    /// </summary>
    public enum CloneDirection
    {
        /// <summary>
        /// The database to clone.
        /// </summary>
        ToTemplate,

        /// <summary>
        /// The clone to database.
        /// </summary>
        ToClone,
    }
}
