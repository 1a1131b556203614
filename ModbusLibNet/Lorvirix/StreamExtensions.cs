using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvirix
{
    /// <summary>
    /// Extension methods for manipulating the data in <see cref="Stream"/> objects.
    /// </summary>
    internal static class StreamExtensions
    {
        /// <summary>
        /// Reads bytes from the current stream, advances the position and fills the given span.
        /// </summary>
        /// <param name="stream">The stream to operate on.</param>
        /// <param name="buffer">When this method returns, contains the bytes read from the current source.</param>
        /// <exception cref="EndOfStreamException">The end of the stream is reached before the span is filled.</exception>
        public static void ReadExactly(this Stream stream, Span<byte> buffer)
        {
            // An empty span returns at once without reading.
            ReadAtLeast(stream, buffer, buffer.Length, true);
        }

        /// <summary>
        /// Reads at least a minimum number of bytes from the current stream, advances the position and
        /// writes it into a span.
        /// </summary>
        /// <param name="stream">The stream to operate on.</param>
        /// <param name="buffer">When this method returns, contains the bytes read from the current source.</param>
        /// <param name="minimumBytes">
        /// The minimum number of bytes to read into the buffer. This value must not be negative.
        /// </param>
        /// <param name="throwOnEndOfStream"><c>true</c> to throw an exception if the end of the stream is reached.</param>
        /// <returns>The total number of bytes read into the buffer location.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="minimumBytes" /> is negative or greater than the length of the <paramref name="buffer" />.
        /// </exception>
        /// <exception cref="EndOfStreamException">The end of the stream is reached before the minimum number of bytes is read.</exception>
        public static int ReadAtLeast(this Stream stream, Span<byte> buffer, int minimumBytes, bool throwOnEndOfStream)
        {
            // A minimum of 0 skips the loop and returns 0 without touching the stream.
            if (minimumBytes < 0 || minimumBytes > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(minimumBytes));
            }

            int totalBytesRead = 0;
            // The loop may read more than minimumBytes, up to buffer.Length. For example, a
            // 10-byte buffer with a minimum of 4 returns 7 if the first Read yields 7.
            while (totalBytesRead < minimumBytes)
            {
                // Read may return fewer bytes than requested. Slicing at totalBytesRead keeps
                // earlier bytes and fills only the remainder.
                int bytesRead = stream.Read(buffer.Slice(totalBytesRead));
                // The slice is never empty here because totalBytesRead < minimumBytes <=
                // buffer.Length. That means 0 can only mean the end of the stream.
                if (bytesRead == 0)
                {
                    if (throwOnEndOfStream)
                    {
                        throw new EndOfStreamException();
                    }

                    // This count can be below minimumBytes, so callers must check it when not
                    // throwing.
                    return totalBytesRead;
                }

                totalBytesRead += bytesRead;
            }

            return totalBytesRead;
        }

        /// <summary>
        /// Asynchronously reads bytes from the current stream, advances the position and fills the given memory region.
        /// </summary>
        /// <param name="stream">The stream to operate on.</param>
        /// <param name="buffer">The memory region to receive the bytes read from the stream.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <exception cref="EndOfStreamException">The end of the stream is reached before the memory region is filled.</exception>
        public static async ValueTask ReadExactlyAsync(this Stream stream, Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            // An empty region completes at once without reading.
            await ReadAtLeastAsync(stream, buffer, buffer.Length, true, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously reads at least a minimum number of bytes from the current stream,
        /// advances the position and writes them into the given memory region.
        /// </summary>
        /// <param name="stream">The stream to operate on.</param>
        /// <param name="buffer">The memory region to receive the bytes read from the stream.</param>
        /// <param name="minimumBytes">
        /// The minimum number of bytes to read into the buffer. This value must not be negative.
        /// </param>
        /// <param name="throwOnEndOfStream">
        /// <c>true</c> to throw an exception if the end of the stream is reached. Otherwise,
        /// the bytes read so far are returned and no exception is thrown.
        /// </param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>
        /// A task that represents the asynchronous read operation and wraps the total number of bytes read into
        /// the buffer. The result value can be less than the minimum number of bytes if the end of the stream
        /// is reached and <paramref name="throwOnEndOfStream"/> is <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="minimumBytes"/> is negative or greater than the length of <paramref name="buffer" />.
        /// </exception>
        /// <exception cref="EndOfStreamException">The end of the stream is reached before the minimum number of bytes is read.</exception>
        public static async ValueTask<int> ReadAtLeastAsync(this Stream stream, Memory<byte> buffer, int minimumBytes, bool throwOnEndOfStream, CancellationToken cancellationToken = default)
        {
            // A minimum of 0 skips the loop and returns 0 without touching the stream.
            if (minimumBytes < 0 || minimumBytes > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(minimumBytes));
            }

            int totalBytesRead = 0;
            // This may read past minimumBytes, up to buffer.Length, in the same way as the
            // synchronous version.
            while (totalBytesRead < minimumBytes)
            {
                // If cancellation makes ReadAsync throw, bytes already copied stay in the buffer
                // but their count is lost to the caller.
                int bytesRead = await stream.ReadAsync(buffer.Slice(totalBytesRead), cancellationToken).ConfigureAwait(false);
                // The slice is never empty here, so a result of 0 means the end of the stream.
                if (bytesRead == 0)
                {
                    if (throwOnEndOfStream)
                    {
                        throw new EndOfStreamException();
                    }

                    // This count can be below minimumBytes, so callers must check it when not
                    // throwing.
                    return totalBytesRead;
                }

                totalBytesRead += bytesRead;
            }

            return totalBytesRead;
        }
    }
}
