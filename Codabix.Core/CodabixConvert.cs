/*
 * Converts values to Codabix types. The CodabixType overloads check the type and pass its TypeCode
 * on, and the overloads without a provider use the invariant culture, so all of them funnel into
 * ChangeType(value, typeCode, provider). ToList converts a sequence element by element into a
 * strongly typed list. FormatIConvertibleNumberOrString runs a formatting callback and retries
 * failing strings by rounding them through decimal.
 */
namespace Codabix
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Lorvirix;

    public static partial class CodabixConvert
    {
        public static object? ChangeType(object? value, CodabixType type)
        {
            Guard.DenyNull(type, nameof(type));

            return ChangeType(value, type.TypeCode);
        }

        public static object? ChangeType(object? value, CodabixTypeCode typeCode)
        {
            return ChangeType(value, typeCode, CultureInfo.InvariantCulture);
        }

        public static object? ChangeType(object? value, CodabixType type, IFormatProvider provider)
        {
            Guard.DenyNull(type, nameof(type));

            return ChangeType(value, type.TypeCode, provider);
        }

        public static IList ToList(IEnumerable items, CodabixType type)
        {
            Guard.DenyNull(items, nameof(items), true);
            Guard.DenyNull(type, nameof(type));

            return ToList(items, type.TypeCode);
        }

        public static IList ToList(IEnumerable items, CodabixTypeCode typeCode)
        {
            Guard.DenyNull(items, nameof(items), true);

            var normalizedType = CodabixType.GetUnderlyingType(typeCode, false);
            // The list is a List<T> of the underlying CLR type created by reflection, so callers
            // get a typed list behind IList; each item is converted with the invariant culture.
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(normalizedType));

            foreach (var item in items)
            {
                list.Add(ChangeType(item, typeCode));
            }

            return list;
        }

        private static T FormatIConvertibleNumberOrString<T>(object value, Func<object, IFormatProvider, T> formatCallback, ref FormatContext context)
        {
            try
            {
                var formatted = formatCallback(value, context.Provider);

                return formatted!;
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                // Only strings get the retry: the text is parsed as decimal with the same provider
                // and rounded to a whole number with ties to even, so "12.7" becomes 13 and "2.5"
                // becomes 2 before the callback runs again. Other failures rethrow with their
                // original stack.
                if (value is string)
                {
                    var decimalValue = Convert.ToDecimal(value, context.Provider);

                    var formatted = formatCallback(Math.Round(decimalValue), context.Provider);

                    return formatted!;
                }

                throw;
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private struct FormatContext
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IFormatProvider Provider;
        }
    }
}
