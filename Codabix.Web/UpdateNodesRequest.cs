/*
 * Bulk update request in which IsSingleTransaction defaults to true and is always written to JSON,
 * even when it is false.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web;

public class UpdateNodesRequest
{
    public UpdateNodesRequest() { }

    /// <summary>
    /// The nodes to be updated
    /// </summary>
    [Required]
    public IEnumerable<UpdateNodeCommand> Commands { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public bool IsSingleTransaction { get; set; } = true;
}
