/*
 * Request wrapper around a single WriteNodeValueCommand that is required for validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

public class WriteNodeValueRequest
{
    private WriteNodeValueCommand _command;

    [Required]
    public WriteNodeValueCommand Command
    {
        get => _command;
        set => _command = value;
    }
}
