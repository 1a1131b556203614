using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

/// <summary>
/// Pairs the id of the target node with its update payload.
/// </summary>
public class UpdateNodeCommand : WebCommand
{
    /// <summary>
    /// The id to be updated.
    /// </summary>
    [Required]
    public string Id { get; set; }
    /// <summary>
    /// The nodes to be updated.
    /// </summary>
    [Required]
    public UpdateNode Node { get; set; }
}
