/*
 * Request to read one node's value, with optional value-property selection, a PerformRead flag and
 * a TimeToLive. System.Text.Json omits each optional field while it holds its default.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using JsonIgnore = System.Text.Json.Serialization.JsonIgnoreAttribute;

namespace Codabix.Web;

public class ReadNodeValueRequest
{
    [Required]
    public ReadNodeCommand Command { get; set; }

    [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault)]
    public IEnumerable<ValuePropertyEnum> Properties { get; set; }

    [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault)]
    public bool PerformRead { get; set; }

    /// <summary>
    /// Null means no time-to-live was given, and it is then left out of JSON.
    /// </summary>
    [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault)]
    public int? TimeToLive { get; set; }
}
