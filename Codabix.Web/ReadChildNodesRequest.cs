/*
 * Request to read a node's children, with an optional property list and paging through Count and
 * Offset.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web;

public class ReadChildNodesRequest
{
    [Required]
    public ReadChildNodesCommand Command { get; set; }

    public IEnumerable<NodePropertyEnum> Properties { get; set; }

    /// <summary>
    /// Defaults to 1000 per page, so a request that never sets Count still pages. System.Text.Json
    /// leaves it out only when it is 0.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int Count { get; set; } = 1000;

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int Offset { get; set; }
}
