/*
 * Request body for a node search by name, with property selection, paging, matching options and a
 * base node; JSON output leaves out members that are null or at their default.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web;

public class FindNodesRequest
{
    /// <summary>
    /// Count is 1000 when a request omits it. WhenWritingDefault only drops 0, so the default of
    /// 1000 is still written out.
    /// </summary>
    private int _count = 1000;
    
    [Required]
    public string Name { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<NodePropertyEnum> Properties { get; set; }
    
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int Offset { get; set; }
    
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int Count
    {
        get => _count;
        set => _count = value;
    }
    
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool PartMatch { get; set; }
    
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool IgnoreCase { get; set; }
    
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string BaseNode { get; set; }
}
