using System.ComponentModel.DataAnnotations;

namespace Beltanix.Web
{
    public class DeleteNodeRequest
    {
        [Required]
        public DeleteNodeCommand Command { get; set; }
    }
}
