using System.ComponentModel.DataAnnotations;

namespace Beltanix.Web;

public class ReadNodeCommand : WebCommand
{
    [Required]
    public string Id { get; set; }
}
