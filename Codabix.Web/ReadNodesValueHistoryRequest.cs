/*
 * Request for reading the value history of several nodes, where the aggregation interval is
 * required and never stored as null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web;

public class ReadNodesValueHistoryRequest : ReadValueHistoryRequest
{
    /// <summary>
    /// The node identifiers with the information to read their value history.
    /// </summary>
    [Required]
    public IEnumerable<ReadNodeValueHistoryCommand> Commands { get; set; }

    [Required]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public new long TimeInterval
    {
        get
        {
            // Maps a null base interval to 0, and with WhenWritingDefault a value of 0 is then
            // left out of the JSON output.
            return base.TimeInterval != null ? base.TimeInterval.Value : 0;
        }
        set
        {
            base.TimeInterval = value;
        }
    }
}
