/*
 * Holds a path object that Newtonsoft.Json skips during serialization.
 */
using Newtonsoft.Json;

namespace Codabix.Web;

public partial class PathValue
{
    public PathValue(object value)
    {
        Value = value;
    }

    [JsonIgnore]
    public object Value { get; set; }
}
