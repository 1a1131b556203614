/*
 * Command to write one node value: Id and Value are required for validation, and the optional
 * ClientRef, an arbitrary caller object, is omitted from JSON when null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web;

public class WriteNodeValueCommand : WebCommand
{
    private string _id;
    private NodeValue _value;
    private object? _clientRef;

    [Required]
    public string Id
    {
        get => _id;
        set => _id = value;
    }

    [Required]
    public NodeValue Value
    {
        get => _value;
        set => _value = value;
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public object? ClientRef
    {
        get => _clientRef;
        set => _clientRef = value;
    }
}
