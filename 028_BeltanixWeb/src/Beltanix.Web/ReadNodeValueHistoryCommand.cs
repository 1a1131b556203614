using System.ComponentModel.DataAnnotations;

namespace Beltanix.Web;

public class ReadNodeValueHistoryCommand : WebCommand
{
    [Required]
    public string Id { get; set; }
}
