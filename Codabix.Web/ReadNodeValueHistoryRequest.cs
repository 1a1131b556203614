/*
 * Value-history request whose required Command names the target node.
 */
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

public class ReadNodeValueHistoryRequest : ReadValueHistoryRequest
{
    [Required]
    public ReadNodeValueHistoryCommand Command { get; set; }
}
