/*
 * Read helpers that call Read or ReadAsync in a loop until a minimum byte count has arrived,
 * because a single read may return fewer bytes than requested. The ReadExactly forms require the
 * whole buffer and throw EndOfStreamException if the stream ends first; the ReadAtLeast forms can
 * instead return the short count.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvirix
{
	public static class StreamExtensions
	{
		public static void ReadExactly(this Stream stream, Span<byte> buffer)
		{
			// https://github.com/dotnet/runtime/blob/d69e2035e955c17f9994ed30f5b541372230026c/src/libraries/Common/tests/TestUtilities/System/IO/StreamHelpers.netcoreapp.cs
			_ = stream.ReadAtLeast(buffer, buffer.Length, true);
		}

		/// <summary>
		/// minimumBytes must be between 0 and buffer.Length, and 0 returns 0 without reading. The
		/// result can exceed the minimum, e.g. a 10-byte buffer, minimum 4, reads of 3 then 5 gives
		/// 8.
		/// </summary>
		public static int ReadAtLeast(this Stream stream, Span<byte> buffer, int minimumBytes, bool throwOnEndOfStream)
		{
			// https://github.com/dotnet/runtime/blob/d69e2035e955c17f9994ed30f5b541372230026c/src/libraries/Common/tests/TestUtilities/System/IO/StreamHelpers.netcoreapp.cs
			if (minimumBytes < 0 || minimumBytes > buffer.Length)
				throw new ArgumentOutOfRangeException($"{nameof(minimumBytes)}");

			int totalBytesRead = 0;
			while (totalBytesRead < minimumBytes)
			{
				// Each read targets only the unfilled remainder, so earlier bytes are not
				// overwritten.
				var bytesRead = stream.Read(buffer.Slice(totalBytesRead));
				// A zero-byte read means end of stream; without the throw option, the partial
				// count is returned, possibly below minimumBytes.
				if (bytesRead == 0)
				{
					if (throwOnEndOfStream)
						throw new EndOfStreamException();

					return totalBytesRead; // return read bytes.
				}

				totalBytesRead += bytesRead;
			}

			return totalBytesRead; // return read bytes
		}

		/// <summary>
		/// An empty buffer completes at once without reading.
		/// </summary>
		public static async ValueTask ReadExactlyAsync(this Stream stream, Memory<byte> buffer, CancellationToken cancellationToken = default)
		{
			// https://github.com/dotnet/runtime/blob/d69e2035e955c17f9994ed30f5b541372230026c/src/libraries/Common/tests/TestUtilities/System/IO/StreamHelpers.netcoreapp.cs
			_ = await stream.ReadAtLeastAsync(buffer, buffer.Length, true, cancellationToken).ConfigureAwait(false);
		}

		public static async ValueTask<int> ReadAtLeastAsync(this Stream stream, Memory<byte> buffer, int minimumBytes, bool throwOnEndOfStream, CancellationToken cancellationToken = default)
		{
			// https://github.com/dotnet/runtime/blob/d69e2035e955c17f9994ed30f5b541372230026c/src/libraries/Common/tests/TestUtilities/System/IO/StreamHelpers.netcoreapp.cs
			if (minimumBytes < 0 || minimumBytes > buffer.Length)
				throw new ArgumentOutOfRangeException($"{nameof(minimumBytes)}");

			int totalBytesRead = 0;
			while (totalBytesRead < minimumBytes)
			{
				// The token is passed to every read, and ConfigureAwait(false) keeps the
				// continuation off any captured context.
				int bytesRead = await stream.ReadAsync(buffer.Slice(totalBytesRead), cancellationToken).ConfigureAwait(false);
				if (bytesRead == 0)
				{
					if (throwOnEndOfStream)
						throw new EndOfStreamException();
					return totalBytesRead; // return read bytes.
				}

				totalBytesRead += bytesRead;
			}

			return totalBytesRead; // return read bytes.
		}
	}
}
