/*
 * Command that executes on the node Id with the required input arguments.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web
{
    public class ExecuteNodeCommandsCommand : WebCommand
    {
        [Required]
        public string Id { get; set; }

        [Required]
        public IEnumerable<NodeArgument> InputArguments { get; set; }


        /// <summary>
        /// System.Text.Json omits ClientRef from output when it is null, so it appears only when
        /// set.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public object ClientRef { get; set; }
    }
}
