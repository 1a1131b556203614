using System.ComponentModel.DataAnnotations;

namespace Beltanix.Web;

public class ReadNodeValueHistoryRequest : ReadValueHistoryRequest
{
    [Required]
    public ReadNodeValueHistoryCommand Command { get; set; }
}
