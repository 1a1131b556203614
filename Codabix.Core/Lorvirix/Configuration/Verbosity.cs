namespace Lorvirix.Configuration
{
    /// <summary>
    /// The target of extended output (see <see cref="ArgumentsBase.Verbosity"/>, e.g. <c>/verbose</c> or <c>/verbose=gui</c>).
    /// </summary>
    public enum Verbosity
    {
        /// <summary>
        /// No extended output.
        /// </summary>
        None = 0,

        /// <summary>
        /// Extended output to the console.
        /// </summary>
        Console,

        /// <summary>
        /// Extended output to the graphical user interface.
        /// </summary>
        Gui,
    }
}
