namespace Codabix.ComponentModel.Dataflow.Specialized;

public partial class CodabixNodeRequest
{
    /// <summary>
    /// Creates a request with a new identifier that is unique in this process.
    /// </summary>
    private protected CodabixNodeRequest(CancellationToken cancellationToken)
        : this(NewIdentifier(), cancellationToken)
    {
    }
}
