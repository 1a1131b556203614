namespace Codabix.ComponentModel.Dataflow
{
    public partial class CodabixDataflowException
    {
        /// <summary>
        /// Creates an instance of the exception without an error code.
        /// </summary>
        /// <param name="message">An error message.</param>
        public CodabixDataflowException(string? message)
            : base(message)
        {
        }
    }
}
