/*
 * Extension helpers for strings: ordinal and case-insensitive comparisons, invariant-culture
 * formatting, grouping characters into fixed-width blocks, encoding to bytes, and lowercase hex
 * digests from MD5, SHA-1 and SHA-256. Overloads without an encoding pass Encoding.Default to the
 * encoding overloads, and each hash overload turns the string into bytes through ToByteArray
 * before hashing. The comparison, partition, encoding and hash members check their receiver with
 * Guard.DenyNull, while the equality and trim helpers take a null receiver without that check.
 */
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Lorvirix;

/// <summary>
/// Defines the static methods for the <see cref="string"/> class.
/// </summary>
public static class StringExtensions
{
    public static bool ContainsCase(this string source, string text)
    {
        Guard.DenyNull(source, nameof(source));

        return source.Contains(text, StringComparison.Ordinal);
    }

    /// <summary>
    /// Unlike the string overload, which looks for a substring, this reports whether any whole
    /// element equals text exactly; a null element matches a null text.
    /// </summary>
    public static bool ContainsCase(this IEnumerable<string> source, string text)
    {
        Guard.DenyNull(source, nameof(source));

        foreach (var val in source)
        {
            if (string.Equals(val, text, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    public static bool ContainsIgnoreCase(this string source, string text)
    {
        Guard.DenyNull(source, nameof(source));

        return source.Contains(text, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Whole-element match ignoring case: "ABC" matches an element "abc", but "AB" does not.
    /// </summary>
    public static bool ContainsIgnoreCase(this IEnumerable<string> source, string text)
    {
        Guard.DenyNull(source, nameof(source));

        foreach (var val in source)
        {
            if (string.Equals(val, text, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    [DebuggerStepThrough]
    public static bool EqualsCase(this string first, string second)
    {
        return string.Equals(first, second, StringComparison.Ordinal);
    }

    [DebuggerStepThrough]
    public static bool EqualsIgnoreCase(this string first, string second)
    {
        return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
    }

    [DebuggerStepThrough]
    public static string Format(this string format, params object[] args)
    {
        // The invariant culture keeps output independent of the current culture: "{0:N1}" with
        // 1234.5 always gives "1,234.5".
        return string.Format(CultureInfo.InvariantCulture, format, args);
    }

    [DebuggerStepThrough]
    public static bool IsNullOrEmpty(this string value)
    {
        // This can be called on a null reference, since an extension call passes the receiver as
        // an argument; it returns true for both null and "".
        return string.IsNullOrEmpty(value);
    }

    /// <summary>
    /// Blocks of four characters, padded with spaces: "12345" gives "   1 2345".
    /// </summary>
    public static string Partition(this string value)
    {
        return Partition(value, 4);
    }

    public static string Partition(this string value, int partitionSize)
    {
        return Partition(value, partitionSize, ' ');
    }

    public static string Partition(this string value, int partitionSize, char paddingChar)
    {
        Guard.DenyNull(value, nameof(value));
        Guard.DenyOutOfRangeExclusive(partitionSize, nameof(partitionSize), 0, int.MaxValue);

        // Number of blocks, rounded up; an empty value gives zero blocks and an empty result.
        var numRows = (int)Math.Ceiling((double)value.Length / partitionSize);
        var result = new StringBuilder(numRows * (partitionSize + 1));

        int startIndex = 0;

        for (int i = numRows; i > 0; i--)
        {
            // The end index counts back from the string's end, so only the first block can be
            // short. For "123456789" with size 4, i=3 gives 9-12+4=1, then 5, then 9, producing "
            // 1 2345 6789".
            int endIndex = (value.Length - (i * partitionSize)) + partitionSize;
            if (result.Length > 0)
            {
                // Blocks are always separated by a space, whatever paddingChar is.
                result.Append(" ");
            }

            result.Append(value[startIndex..endIndex].PadLeft(partitionSize, paddingChar));

            startIndex = endIndex;
        }

        return result.ToString();
    }

    public static byte[] ToByteArray(this string value)
    {
        // The bytes, and so every digest from the overloads without an encoding, depend on
        // Encoding.Default; pass an explicit encoding when digests must match those computed
        // elsewhere.
        return ToByteArray(value, Encoding.Default);
    }

    public static byte[] ToByteArray(this string value, Encoding encoding)
    {
        Guard.DenyNull(value, nameof(value));
        Guard.DenyNull(encoding, nameof(encoding));

        return encoding.GetBytes(value);
    }

    [Obsolete("Use 'ToSHA256' instead.")]
    public static string ToMD5(this string value)
    {
        return ToMD5(value, Encoding.Default);
    }

    [Obsolete("Use 'ToSHA256' instead.")]
    public static string ToMD5(this string value, Encoding encoding)
    {
        Guard.DenyNull(value, nameof(value));
        Guard.DenyNull(encoding, nameof(encoding));

        var data = Array.Empty<byte>();

        using (var md5Hash = MD5.Create())
        {
            data = md5Hash.ComputeHash(value.ToByteArray(encoding));
        }

        // Each byte becomes two lowercase hex digits, so byte 10 gives "0a" and an MD5 digest
        // gives 32 characters.
        var r = CultureInfo.InvariantCulture;
        var sb = new string[data.Length];
        for (var i = 0; i < data.Length; i++)
        {
            sb[i] = data[i].ToString("x2", r);
        }

        return string.Concat(sb);
    }

    [Obsolete("Use 'ToSHA256' instead.")]
    public static string ToSHA1(this string value)
    {
        return ToSHA1(value, Encoding.Default);
    }

    [Obsolete("Use 'ToSHA256' instead.")]
    public static string ToSHA1(this string value, Encoding encoding)
    {
        Guard.DenyNull(value, nameof(value));
        Guard.DenyNull(encoding, nameof(encoding));

        var data = Array.Empty<byte>();

        using (var hashAlgorithm = SHA1.Create())
        {
            data = hashAlgorithm.ComputeHash(value.ToByteArray(encoding));
        }

        // Same hex conversion; a SHA-1 digest gives 40 characters.
        var r = CultureInfo.InvariantCulture;
        var sb = new string[data.Length];
        for (var i = 0; i < data.Length; i++)
        {
            sb[i] = data[i].ToString("x2", r);
        }

        return string.Concat(sb);
    }

    public static string ToSHA256(this string value)
    {
        return ToSHA256(value, Encoding.Default);
    }

    public static string ToSHA256(this string value, Encoding encoding)
    {
        Guard.DenyNull(value, nameof(value));
        Guard.DenyNull(encoding, nameof(encoding));

        var data = Array.Empty<byte>();

        using (var hashAlgorithm = SHA256.Create())
        {
            data = hashAlgorithm.ComputeHash(value.ToByteArray(encoding));
        }

        // Same hex conversion; a SHA-256 digest gives 64 characters.
        var r = CultureInfo.InvariantCulture;
        var sb = new string[data.Length];
        for (var i = 0; i < data.Length; i++)
        {
            sb[i] = data[i].ToString("x2", r);
        }

        return string.Concat(sb);
    }

    [DebuggerStepThrough]
    public static string TrimToEmpty(this string value)
    {
        // null gives "", and "  a " gives "a".
        return value is null ? string.Empty : value.Trim();
    }

    [DebuggerStepThrough]
    public static string? TrimToNull(this string value)
    {
        // Empty input returns early; whitespace-only input becomes empty after Trim and also
        // yields null.
        if (value is null || value.Length == 0)
        {
            return null;
        }

        value = value.Trim();
        return value.Length > 0 ? value : null;
    }
}
