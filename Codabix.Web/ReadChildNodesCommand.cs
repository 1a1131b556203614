/*
 * Command that names, by its required Id, the node whose children are read.
 */
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

public class ReadChildNodesCommand : WebCommand
{
    [Required]
    public string Id { get; set; }
}
