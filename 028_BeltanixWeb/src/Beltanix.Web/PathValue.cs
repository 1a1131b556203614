using Newtonsoft.Json;

namespace Beltanix.Web;

public class PathValue
{
    public PathValue(object value)
    {
        Value = value;
    }

    [JsonIgnore]
    public object Value { get; set; }
}
