using System.ComponentModel.DataAnnotations;

namespace Beltanix.Web
{
    public class DeleteNodeCommand : WebCommand
    {
        [Required]
        public string Id { get; set; }
    }
}
