namespace Codabix.ComponentModel.Dataflow
{
    public partial class CodabixDataContext
    {
        /// <summary>
        /// The context returned by <see cref="None"/>: no driver, no logger, only its own cancellation.
        /// </summary>
        private sealed class NoneDataContext : CodabixDataContext
        {
        }
    }
}
