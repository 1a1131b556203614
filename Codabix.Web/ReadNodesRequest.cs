using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web;

public partial class ReadNodesRequest
{
    /// <summary>
    /// The commands to read the nodes.
    /// </summary>
    [Required]
    public IEnumerable<ReadNodeCommand> Commands { get; set; }
    /// <summary>
    /// The properties to read.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public IEnumerable<NodePropertyEnum> Properties { get; set; }
}
