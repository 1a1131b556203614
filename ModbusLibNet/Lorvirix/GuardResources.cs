namespace Lorvirix;

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

using Lorvirix.Resources;

/// <summary>
/// Guard routines and helpers.
/// </summary>
internal static class Guard
{
    /// <summary>
    /// Ensures that the parameter is a defined enumeration value.
    /// </summary>
    /// <typeparam name="T">The enum type.</typeparam>
    /// <param name="value">The enum value.</param>
    /// <param name="parameterName">The parameter name.</param>
    public static void DenyInvalidEnum<T>(
        T value,
        string parameterName)
        where T : struct, Enum
    {
        if (!Enum.IsDefined(value))
        {
            throw new InvalidEnumArgumentException(parameterName, (int)(object)value, value.GetType());
        }
    }

    /// <summary>
    /// Ensures that the parameter is a defined enumeration value.
    /// </summary>
    /// <param name="value">The enum value.</param>
    /// <param name="parameterName">The parameter name.</param>
    public static void DenyInvalidEnum(
        Enum value,
        string parameterName)
    {
        Guard.DenyNull(value, parameterName);

        if (!Enum.IsDefined(value.GetType(), value))
        {
            throw new InvalidEnumArgumentException(parameterName, (int)(object)value, value.GetType());
        }
    }

    /// <summary>
    /// Ensures that the parameter is not null.
    /// </summary>
    /// <param name="value">The object.</param>
    /// <param name="parameterName">The parameter name.</param>
    /// <param name="denyNullElements">
    /// Deny null elements inside of enumerable types.
    /// </param>
    [DebuggerStepThrough]
    public static void DenyNull(
        object value,
        [CallerArgumentExpression(nameof(value))] string parameterName = "",
        bool denyNullElements = false)
    {
        if (value is null)
        {
            throw new ArgumentNullException(parameterName);
        }

        if (denyNullElements)
        {
            var enumerable = value as System.Collections.IEnumerable;

            if (enumerable is not null)
            {
                var index = 0;

                foreach (var element in enumerable)
                {
                    if (element is null)
                    {
                        var elementName = string.Format(
                            CultureInfo.InvariantCulture,
                            e.cs(-794045975),
                            parameterName,
                            index);

                        Guard.DenyNull(element, elementName);
                    }

                    index++;
                }
            }
        }
    }

    /// <summary>
    /// Ensures that the parameter is not null or empty.
    /// </summary>
    /// <param name="value">The string.</param>
    /// <param name="parameterName">The parameter name.</param>
    [DebuggerStepThrough]
    public static void DenyNullOrEmpty(
        string value,
        string parameterName)
    {
        // Verify that the string is not null.

        Guard.DenyNull(value, parameterName);

        // Verify the length of the string is greater than zero.

        if (value.Length == 0)
        {
            var message = string.Format(
                CultureInfo.InvariantCulture,
                GuardResources.StringIsEmpty,
                parameterName);

            throw new ArgumentException(message, parameterName);
        }
    }

    /// <summary>
    /// Ensures a comparable value fits within an inclusive range.
    /// </summary>
    /// <param name="value">The comparable value.</param>
    /// <param name="parameterName">The parameter name.</param>
    /// <param name="min">
    /// The inclusive minimum value allowed.
    /// </param>
    /// <param name="max">
    /// The inclusive maximum value allowed.
    /// </param>
    public static void DenyOutOfRange(
        IComparable value,
        string parameterName,
        object min,
        object max)
    {
        // Verify that the value is not less than the minimum.

        if (value.CompareTo(min) < 0)
        {
            throw new ArgumentOutOfRangeException(parameterName);
        }

        // Verify that the value is not greater than the maximum.

        if (value.CompareTo(max) > 0)
        {
            throw new ArgumentOutOfRangeException(parameterName);
        }
    }

    /// <summary>
    /// Ensures a comparable value fits within an inclusive range.
    /// </summary>
    /// <typeparam name="T">The comparable type.</typeparam>
    /// <param name="value">The comparable value.</param>
    /// <param name="parameterName">The parameter name.</param>
    /// <param name="min">
    /// The inclusive minimum value allowed.
    /// </param>
    /// <param name="max">
    /// The inclusive maximum value allowed.
    /// </param>
    public static void DenyOutOfRange<T>(
        T value,
        string parameterName,
        T min,
        T max)
        where T : IComparable<T>
    {
        // Verify that the value is not less than the minimum.

        if (value.CompareTo(min) < 0)
        {
            throw new ArgumentOutOfRangeException(parameterName);
        }

        // Verify that the value is not greater than the maximum.

        if (value.CompareTo(max) > 0)
        {
            throw new ArgumentOutOfRangeException(parameterName);
        }
    }

    /// <summary>
    /// Ensures a comparable value fits within an exclusive range.
    /// </summary>
    /// <typeparam name="T">The comparable type.</typeparam>
    /// <param name="value">The comparable value.</param>
    /// <param name="parameterName">The parameter name.</param>
    /// <param name="min">
    /// The exclusive minimum value allowed.
    /// </param>
    /// <param name="max">
    /// The exclusive maximum value allowed.
    /// </param>
    public static void DenyOutOfRangeExclusive<T>(
        T value,
        string parameterName,
        T min,
        T max)
        where T : IComparable<T>
    {
        // Verify that the value is not less than or equal to the minimum.

        if (value.CompareTo(min) <= 0)
        {
            throw new ArgumentOutOfRangeException(parameterName);
        }

        // Verify that the value is not greater than or equal to the maximum.

        if (value.CompareTo(max) >= 0)
        {
            throw new ArgumentOutOfRangeException(parameterName);
        }
    }

    /// <summary>
    /// Ensures a comparable value fits within an inclusive range.
    /// </summary>
    /// <typeparam name="T">The comparable type.</typeparam>
    /// <param name="value">The comparable value.</param>
    /// <param name="parameterName">The parameter name.</param>
    /// <param name="min">
    /// The inclusive minimum value allowed.
    /// </param>
    /// <param name="max">
    /// The inclusive maximum value allowed.
    /// </param>
    public static void DenyOutOfRangeInclusive<T>(
        T value,
        string parameterName,
        T min,
        T max)
        where T : IComparable<T>
    {
        Guard.DenyOutOfRange(value, parameterName, min, max);
    }
}

/// <summary>
/// Represents the guard resource strings.
/// </summary>
[GeneratedCode(
    "System.Resources.Tools.StronglyTypedResourceBuilder",
    "15.0.0.0")]
[DebuggerNonUserCode]
[Obfuscation(StripAfterObfuscation = false)]
internal class GuardResources
{
    /// <summary>
    /// The cached resource manager for this instance.
    /// </summary>
    private static ResourceManager? resourceMan;

    /// <summary>
    /// The cached resource culture for this instance.
    /// </summary>
    private static CultureInfo? resourceCulture;

    /// <summary>
    /// Gets the caching resource manager for this instance.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
        get
        {
            if (resourceMan is null)
            {
                resourceMan = PackageResources.CreateManager<GuardResources>(
                    ProjectProperties.RootNamespace,
                    e.cs(-794045958));
            }

            return resourceMan;
        }
    }

    /// <summary>
    /// Gets or sets the default culture used when none is explicitly given.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo? Culture
    {
        get { return resourceCulture; }
        set { resourceCulture = value; }
    }

    /// <summary>
    /// Gets the message used when a string argument is empty.
    /// </summary>
    internal static string StringIsEmpty
    {
        get { return ResourceManager.GetString(e.cs(-794046002), resourceCulture)!; }
    }
}
