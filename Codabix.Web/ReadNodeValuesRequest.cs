using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web;

/// <summary>
/// Request body for reading the current values of several nodes. Optional members left at their
/// default (empty, false or null) are omitted when this request is serialized to JSON.
/// </summary>
public class ReadNodeValuesRequest
{
    /// <summary>
    /// The node identifiers with the information to read their values.
    /// </summary>
    [Required]
    public IEnumerable<ReadNodeValueCommand> Commands { get; set; }

    /// <summary>
    /// The node value properties to read.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public IEnumerable<ValuePropertyEnum> Properties { get; set; }

    /// <summary>
    /// Whether to perform a read on the device or read the cached value.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool PerformRead { get; set; }

    /// <summary>
    /// The time to live in seconds of the results.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int? TimeToLive { get; set; }

    /// <summary>
    /// Whether to throw an error if one of the value is not ok.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool IsSingleTransaction { get; set; }
}
