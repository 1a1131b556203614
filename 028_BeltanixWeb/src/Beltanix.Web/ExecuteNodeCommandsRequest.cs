using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Beltanix.Web
{
    public class ExecuteNodeCommandsRequest
    {
        [Required]
        public ExecuteNodeCommandsCommand Command { get; set; }
    }
}
