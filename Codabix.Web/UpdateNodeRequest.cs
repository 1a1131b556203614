using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

/// <summary>
/// Holds exactly one command, not a collection like the read requests.
/// </summary>
public class UpdateNodeRequest
{
    /// <summary>
    /// The command to update a single node. The id can be specified or be part of the node payload.
    /// </summary>
    [Required]
    public UpdateNodeCommand Command { get; set; }
}
