/*
 * Command that names, by its required Id, the node whose value history is read.
 */
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

public class ReadNodeValueHistoryCommand : WebCommand
{
    [Required]
    public string Id { get; set; }
}
