/*
 * Request to read one node with an optional property list. A null list is left out of JSON output.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web;

public class ReadNodeRequest
{
    [Required]
    public ReadNodeCommand Command { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public IEnumerable<NodePropertyEnum> Properties { get; set; }
}
