/*
 * Command that names, by its required Id, the single node to read.
 */
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

public class ReadNodeCommand : WebCommand
{
    [Required]
    public string Id { get; set; }
}
