/*
 * Request that looks up a node by a required path, optionally naming the properties to return and
 * a base node.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web
{
    public class FindNodeRequest
    {
        [Required]
        public string Path { get; set; }

        /// <summary>
        /// Null Properties and BaseNode values are left out of System.Text.Json output.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<NodePropertyEnum> Properties { get; set; }
        
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string BaseNode { get; set; }
    }
}
