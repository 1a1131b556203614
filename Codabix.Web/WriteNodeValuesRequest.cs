/*
 * Request carrying several write commands and a transaction flag that defaults to true.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web;

public class WriteNodeValuesRequest
{
    private IEnumerable<WriteNodeValueCommand> _commands;
    private bool _isSingleTransaction = true;

    [Required]
    public IEnumerable<WriteNodeValueCommand> Commands
    {
        get => _commands;
        set => _commands = value;
    }

    /// <summary>
    /// Never omitted from JSON, so the flag is written even when it holds its default value.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public bool IsSingleTransaction
    {
        get => _isSingleTransaction;
        set => _isSingleTransaction = value;
    }
}
