using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Codabix.Web;

/// <summary>
/// Shared filters for value history reads. Limit starts at 1000, but WhenWritingDefault compares
/// against 0, so 1000 is still written to JSON and only 0 is dropped.
/// </summary>
public abstract class ReadValueHistoryRequest
{
    /// <summary>
    /// The start of the time interval to read the history of the values. Mutually exclusive with the <see cref="TimeRange"/> field.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTime? Start { get; set; }
    
    /// <summary>
    /// The end of the time interval to read the history of the values. Mutually exclusive with the <see cref="TimeRange"/> field.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTime? End { get; set; }

    /// <summary>
    /// A predefined time range to read the history of the values. Mutually exclusive with the <see cref="Start"/> or <see cref="End"/> fields.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PredefinedTimeRange? TimeRange { get; set; }

    /// <summary>
    /// The maximum number of values to return in the result.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int Limit { get; set; } = 1000;

    /// <summary>
    /// The time interval in milliseconds in which the system will aggregate the values of the history.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public long? TimeInterval { get; set; }

    /// <summary>
    /// The array of property flags to read for each value.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IEnumerable<ValuePropertyEnum> Properties { get; set; }

    /// <summary>
    /// Whether the first query result should be skipped.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool SkipFirst { get; set; }

    /// <summary>
    /// Protected, so only derived request types that add their own commands can be created.
    /// </summary>
    protected ReadValueHistoryRequest()
    {

    }
}
