using System.ComponentModel.DataAnnotations;

namespace Beltanix.Web;

public class ReadNodeValueCommand : WebCommand
{
    [Required]
    public string Id { get; set; }
}
