/*
 * Reads text from a TextReader into one string through a pooled char buffer. It stops at end of
 * input, after a single read when readMore is false, or when the character limit is reached.
 * Without maxLength the limit is 104857600 characters.
 */
using System;
using System.Buffers;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Codabix.Common;

internal static class TextReaderExtensions
{
    public static async Task<string> ReadTextAsync(this TextReader reader, int? maxLength = null, bool readMore = true)
    {
        // Returns at once without renting a buffer.
        if (maxLength == 0)
        {
            return string.Empty;
        }

        // Rent may hand back a larger array than requested, so each read below is clamped to what
        // is left of the limit.
        char[] chars = ArrayPool<char>.Shared.Rent(Math.Min(maxLength ?? int.MaxValue, Constants.ReceiveBufferSize));

        try
        {
            var sb = new StringBuilder();

            int readLimit = maxLength ?? 104857600;
            int readableChars;
            int readChars = 0;

            do
            {
                // Example: limit 10 with a 16-char array; the first read asks for 10 chars; after
                // 6 arrive, the next asks for at most 4.
                readableChars = await reader.ReadAsync(chars.AsMemory(0, Math.Min(chars.Length, readLimit - readChars)));

                if (readableChars > 0)
                {
                    sb.Append(chars.AsSpan(0, readableChars));
                    readChars += readableChars;
                }
            }
            while (readableChars > 0 && readMore && readLimit - readChars > 0);

            return sb.ToString();
        }
        finally
        {
            // This runs in finally so the buffer goes back to the pool even if a read throws.
            ArrayPool<char>.Shared.Return(chars);
        }
    }
}
