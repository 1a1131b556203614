namespace Codabix.Web
{
    /// <summary>
    /// The response from the server to a <see cref="CreateNodesRequest"/>.
    /// </summary>
    public class CreateNodesResponse : WebBatchResponse<CreateNodeResult>
    {
        /// <summary>
        /// Adds a <see cref="CreateNodeResult"/> to this collection.
        /// </summary>
        /// <param name="id">The id of the created node</param>
        /// <param name="error">An optional error message occurred during processing the command.</param>
        internal void AddResult(object id, string error)
        {
            // Id and error are wrapped together in one CreateNodeResult, so each batch entry
            // carries its own outcome.
            AddTypedResult(new CreateNodeResult(id, error));
        }
    }
}
