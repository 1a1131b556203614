using System;
using System.ComponentModel.DataAnnotations;

namespace Beltanix.Web
{
    public class DeleteChildNodesCommand
    {
        [Required]
        public String Id { get; set; }
    }
}
