using System.Globalization;
using System.Xml.Linq;

namespace Lorvirix;

/// <summary>
/// Defines the static methods for the <see cref="XElement"/> class.
/// </summary>
public static class XElementExtensions
{
    /// <summary>
    /// Gets the value of an attribute converted to <typeparamref name="T"/>, or <paramref name="defaultValue"/> if the
    /// element has no such attribute.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="element">The element.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="defaultValue">The value returned if the attribute is missing or not a member of the enum <typeparamref name="T"/>.</param>
    public static T? GetAttributeValue<T>(this XElement element, XName name, T? defaultValue = default)
    {
        Guard.DenyNull(element, nameof(element));

        var attribute = element.Attribute(name);
        return attribute is null ? defaultValue : ChangeValue(attribute.Value, defaultValue);
    }

    /// <summary>
    /// Gets the value of a child element converted to <typeparamref name="T"/>, or <paramref name="defaultValue"/> if
    /// the element has no such child.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="element">The element.</param>
    /// <param name="name">The name of the child element.</param>
    /// <param name="defaultValue">The value returned if the child is missing or not a member of the enum <typeparamref name="T"/>.</param>
    public static T? GetElementValue<T>(this XElement element, XName name, T? defaultValue = default)
    {
        Guard.DenyNull(element, nameof(element));

        var child = element.Element(name);
        return child is null ? defaultValue : ChangeValue(child.Value, defaultValue);
    }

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
