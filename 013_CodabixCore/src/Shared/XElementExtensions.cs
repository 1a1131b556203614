using System.Globalization;

namespace Lorvirix;

/// <summary>
/// Defines the static methods for the <see cref="XElement"/> class.
/// </summary>
public static class XElementExtensions
{
    private static T? ChangeValue<T>(string value, T? defaultValue)
    {
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

        if (type == typeof(string))
        {
            return (T)(object)value.TrimToEmpty();
        }
        else if (type.IsEnum)
        {
            if (Enum.IsDefined(type, value))
            {
                return (T)Enum.Parse(type, value, true);
            }
            else
            {
                return defaultValue;
            }
        }
        else if (type == typeof(Guid))
        {
            return (T)(object)new Guid(value);
        }
        else
        {
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
