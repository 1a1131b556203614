/*
 * Command that names, by its required Id, the node whose value is read.
 */
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

public class ReadNodeValueCommand : WebCommand
{
    [Required]
    public string Id { get; set; }
}
