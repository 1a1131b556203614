using System.ComponentModel.DataAnnotations;

namespace Beltanix.Web;

public class ReadChildNodesCommand : WebCommand
{
    [Required]
    public string Id { get; set; }
}
