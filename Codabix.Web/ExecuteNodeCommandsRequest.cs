/*
 * Wraps a single required ExecuteNodeCommandsCommand as the request payload.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Codabix.Web
{
    public class ExecuteNodeCommandsRequest
    {
        [Required]
        public ExecuteNodeCommandsCommand Command { get; set; }
    }
}
