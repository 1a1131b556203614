/*
 * Immutable result of one node write, holding the node id, the value status and an optional client
 * reference.
 */
using System.Text.Json.Serialization;

namespace Codabix.Web;

public class WriteNodeValueResult : WebResult
{
    private readonly string _id;
    private readonly CodabixNodeValueStatus? _status;
    private readonly object? _clientRef;

    public WriteNodeValueResult(string id, CodabixNodeValueStatus? status, object? clientRef = null)
    {
        _id = id;
        _status = status;
        _clientRef = clientRef;
    }

    public string Id => _id;
    /// <summary>
    /// Hides the inherited integer Status, which keeps its default of 200.
    /// </summary>
    public CodabixNodeValueStatus? Status => _status;

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public object? ClientRef => _clientRef;
}
