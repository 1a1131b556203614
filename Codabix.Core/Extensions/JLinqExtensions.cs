using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Codabix.Extensions;

public static class JLinqExtensions
{
    /// <summary>
    /// Extension form of <see cref="JLinq.ParseJObject(string, JsonLoadSettings)"/>.
    /// </summary>
    public static JObject ParseJObject(this string value, JsonLoadSettings? loadSettings = null) => JLinq.ParseJObject(value, loadSettings);
}
