/*
 * Static lookup that turns integer ids into strings. Each result is cached in a concurrent
 * dictionary, so repeated and concurrent lookups share one entry. The raw data, key, version,
 * stream buffer and read position are kept as static state.
 */
using System.Collections.Concurrent;

internal static partial class StringTable
{
	private static ConcurrentDictionary<int, string> _cache;
	private static byte[] _data;
	private static int _dataLength;
	private static short _version;
	private static byte[] _key;
	private static int _keyLength;
	private static StreamBuffer _buffer;
	private static int _position;

	static StringTable()
	{
		_cache = new ConcurrentDictionary<int, string>();
	}

	private sealed class StreamBuffer
	{
		private Stream _stream;
		private byte[] _bytes;

		public StreamBuffer(Stream stream)
		{
			_stream = stream;
			// A four-byte scratch buffer, reused for reads.
			_bytes = new byte[4];
		}
	}
}
