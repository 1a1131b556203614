using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Lorvirix
{
    /// <summary>
    /// Extension methods for manipulating the value of <see cref="string"/> objects.
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// Determines whether the specified string occurs within this string, using case-sensitive test.
        /// </summary>
        /// <param name="self">The <see cref="string"/> value to test.</param>
        /// <param name="value">The <see cref="string"/> value to seek.</param>
        public static bool ContainsCase(this string self, string value)
        {
            Guard.DenyNull(self, nameof(self));

            return self.Contains(value, StringComparison.Ordinal);
        }

        /// <summary>
        /// Determines whether the specified string occurs within this sequence, using case-sensitive test.
        /// </summary>
        /// <param name="self">The <see cref="IEnumerable{String}"/> value to test.</param>
        /// <param name="value">The <see cref="string"/> value to seek.</param>
        public static bool ContainsCase(this IEnumerable<string> self, string value)
        {
            Guard.DenyNull(self, nameof(self));

            foreach (var item in self)
            {
                if (string.Equals(item, value, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified string occurs within this string, using case-insensitive test.
        /// </summary>
        /// <param name="self">The <see cref="string"/> value to test.</param>
        /// <param name="value">The <see cref="string"/> value to seek.</param>
        public static bool ContainsIgnoreCase(this string self, string value)
        {
            Guard.DenyNull(self, nameof(self));

            return self.Contains(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether the specified string occurs within this sequence, using case-insensitive test.
        /// </summary>
        /// <param name="self">The <see cref="IEnumerable{String}"/> value to test.</param>
        /// <param name="value">The <see cref="string"/> value to seek.</param>
        public static bool ContainsIgnoreCase(this IEnumerable<string> self, string value)
        {
            Guard.DenyNull(self, nameof(self));

            foreach (var item in self)
            {
                if (string.Equals(item, value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Indicates whether this instance and a specified string are equal using case-sensitive test.
        /// </summary>
        /// <param name="self">The <see cref="string"/> value to test.</param>
        /// <param name="value">The <see cref="string"/> value to seek.</param>
        [System.Diagnostics.DebuggerStepThrough]
        public static bool EqualsCase(this string self, string value)
        {
            return string.Equals(self, value, StringComparison.Ordinal);
        }

        /// <summary>
        /// Indicates whether this instance and a specified string are equal using case-insensitive test.
        /// </summary>
        /// <param name="self">The <see cref="string"/> value to test.</param>
        /// <param name="value">The <see cref="string"/> value to seek.</param>
        [System.Diagnostics.DebuggerStepThrough]
        public static bool EqualsIgnoreCase(this string self, string value)
        {
            return string.Equals(self, value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replaces one or more format items in a specified string with the string representation of a
        /// specified object.
        /// </summary>
        /// <param name="self">The <see cref="string"/> value to test.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        [System.Diagnostics.DebuggerStepThrough]
        public static string Format(this string self, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, self, args);
        }

        /// <summary>
        /// Indicates whether the specified string value is <see cref="string.Empty"/> or <c>null</c>.
        /// </summary>
        /// <param name="self">The <see cref="string"/> value to test.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="self"/> is <see cref="string.Empty"/> or <c>null</c>; otherwise, <c>false</c>.
        /// </returns>
        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsNullOrEmpty(this string self)
        {
            return string.IsNullOrEmpty(self);
        }

        /// <summary>
        /// Splits an input string into lines of 4 characters each, padding the first line on the left with
        /// the space (32) character.
        /// </summary>
        /// <param name="value">A sequence of characters to delimit.</param>
        /// <returns>A new <see cref="string"/> with each line delimited.</returns>
        public static string Partition(this string value)
        {
            return Partition(value, 4);
        }

        /// <summary>
        /// Splits an input string into lines of the specified <paramref name="count"/> of characters each,
        /// padding the first line on the left with the space (32) character.
        /// </summary>
        /// <param name="value">A sequence of characters to delimit.</param>
        /// <param name="count">The number of characters per output line.</param>
        /// <returns>A new <see cref="string"/> with each line delimited.</returns>
        public static string Partition(this string value, int count)
        {
            return Partition(value, count, ' ');
        }

        /// <summary>
        /// Splits an input string into lines of the specified <paramref name="count"/> of characters each,
        /// padding the first line on the left with the specified character.
        /// </summary>
        /// <param name="value">A sequence of characters to delimit.</param>
        /// <param name="count">The number of characters per output line.</param>
        /// <param name="c">The character used to pad the first line.</param>
        /// <returns>A new <see cref="string"/> with each line delimited.</returns>
        public static string Partition(this string value, int count, char c)
        {
            Guard.DenyNull(value, nameof(value));
            Guard.DenyOutOfRangeExclusive(count, nameof(count), 0, int.MaxValue);

            StringBuilder sb = null;

            int lineCount = (int)Math.Ceiling(value.Length / (double)count);

            sb = new StringBuilder(lineCount * (count + 1));

            int prev = 0;
            for (int i = lineCount; i > 0; i--)
            {
                int next = value.Length - (i * count) + count;
                if (sb.Length != 0)
                {
                    sb.Append("\r\n");
                }

                var sub = value.Substring(prev, next - prev);
                sb.Append(sub.PadLeft(count, c));

                prev = next;
            }

            return sb.ToString();
        } 

        /// <summary>
        /// Converts a text string into a binary array using the <see cref="Encoding.Default"/> encoding.
        /// </summary>
        /// <param name="self">This <see cref="string"/> value to convert.</param>
        public static byte[] ToByteArray(this string self)
        {
            return self.ToByteArray(Encoding.Default);
        }

        /// <summary>
        /// Converts a text string into a binary array using the specified <see cref="Encoding"/> value.
        /// </summary>
        /// <param name="self">This <see cref="string"/> value to convert.</param>
        /// <param name="value">The <see cref="Encoding"/> value to use for conversion of this string.</param>
        /// <exception cref="ArgumentNullException"><paramref name="self"/> or <paramref name="value"/> is <c>null</c>.</exception>
        public static byte[] ToByteArray(this string self, Encoding value)
        {
            Guard.DenyNull(self, nameof(self));
            Guard.DenyNull(value, nameof(value));

            return value.GetBytes(self);
        }

        /// <summary>
        /// Converts a text string into an MD5 cryptographic hash using the <see cref="Encoding.Default"/> encoding.
        /// </summary>
        /// <param name="self">This <see cref="string"/> value to convert.</param>
        [Obsolete("Use 'ToSHA256' instead.")]
        public static string ToMD5(this string self)
        {
            return self.ToMD5(Encoding.Default);
        }

        /// <summary>
        /// Converts a text string into an MD5 cryptographic hash using the specified <see cref="Encoding"/> value.
        /// </summary>
        /// <param name="self">This <see cref="string"/> value to convert.</param>
        /// <param name="value">The <see cref="Encoding"/> value to use for conversion of this string.</param>
        /// <exception cref="ArgumentNullException"><paramref name="self"/> or <paramref name="value"/> is <c>null</c>.</exception>
        [Obsolete("Use 'ToSHA256' instead.")]
        public static string ToMD5(this string self, Encoding value)
        {
            Guard.DenyNull(self, nameof(self));
            Guard.DenyNull(value, nameof(value));

            byte[] hashBytes = null;

            using (MD5 md5 = MD5.Create())
            {
                hashBytes = md5.ComputeHash(self.ToByteArray(value));
            }

            var culture = CultureInfo.InvariantCulture;
            var sb = new string[hashBytes.Length];
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb[i] = hashBytes[i].ToString("X2", culture);
            }

            return string.Concat(sb);
        }

        /// <summary>
        /// Converts a text string into an SHA-1 cryptographic hash using the <see cref="Encoding.Default"/> encoding.
        /// </summary>
        /// <param name="self">This <see cref="string"/> value to convert.</param>
        [Obsolete("Use 'ToSHA256' instead.")]
        public static string ToSHA1(this string self)
        {
            return self.ToSHA1(Encoding.Default);
        }

        /// <summary>
        /// Converts a text string into an SHA-1 cryptographic hash using the specified <see cref="Encoding"/> value.
        /// </summary>
        /// <param name="self">This <see cref="string"/> value to convert.</param>
        /// <param name="value">The <see cref="Encoding"/> value to use for conversion of this string.</param>
        /// <exception cref="ArgumentNullException"><paramref name="self"/> or <paramref name="value"/> is <c>null</c>.</exception>
        [Obsolete("Use 'ToSHA256' instead.")]
        public static string ToSHA1(this string self, Encoding value)
        {
            Guard.DenyNull(self, nameof(self));
            Guard.DenyNull(value, nameof(value));

            byte[] hashBytes = null;

            using (SHA1 sha = SHA1.Create())
            {
                hashBytes = sha.ComputeHash(self.ToByteArray(value));
            }

            var culture = CultureInfo.InvariantCulture;
            var sb = new string[hashBytes.Length];
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb[i] = hashBytes[i].ToString("X2", culture);
            }

            return string.Concat(sb);
        }

        /// <summary>
        /// Converts a text string into an SHA-256 cryptographic hash using the <see cref="Encoding.Default"/> encoding.
        /// </summary>
        /// <param name="self">This <see cref="string"/> value to convert.</param>
        public static string ToSHA256(this string self)
        {
            return self.ToSHA256(Encoding.Default);
        }

        /// <summary>
        /// Converts a text string into an SHA-256 cryptographic hash using the specified <see cref="Encoding"/> value.
        /// </summary>
        /// <param name="self">This <see cref="string"/> value to convert.</param>
        /// <param name="value">The <see cref="Encoding"/> value to use for conversion of this string.</param>
        /// <exception cref="ArgumentNullException"><paramref name="self"/> or <paramref name="value"/> is <c>null</c>.</exception>
        public static string ToSHA256(this string self, Encoding value)
        {
            Guard.DenyNull(self, nameof(self));
            Guard.DenyNull(value, nameof(value));

            byte[] hashBytes = null;

            using (SHA256 sha = SHA256.Create())
            {
                hashBytes = sha.ComputeHash(self.ToByteArray(value));
            }

            var culture = CultureInfo.InvariantCulture;
            var sb = new string[hashBytes.Length];
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb[i] = hashBytes[i].ToString("X2", culture);
            }

            return string.Concat(sb);
        }

        /// <summary>
        /// Removes all leading and trailing white-space characters from a string; if the input string is
        /// <c>null</c>, <see cref="string.Empty"/> is returned.
        /// </summary>
        /// <param name="value">The source string.</param>
        [System.Diagnostics.DebuggerStepThrough]
        public static string TrimToEmpty(this string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value.Trim();
        }

        /// <summary>
        /// Removes all leading and trailing white-space characters from a string; if the input string is
        /// <c>null</c>, empty or consists only of white space, <see langword="null"/> is returned.
        /// </summary>
        /// <param name="value">The source string.</param>
        [System.Diagnostics.DebuggerStepThrough]
        public static string TrimToNull(this string value)
        {
            if (value == null || value.Length == 0)
            {
                return null;
            }

            value = value.Trim();
            if (value.Length == 0)
            {
                return null;
            }

            return value;
        }
    }
}
