using System;

namespace ModbusLibNet
{
	/// <summary>
	/// Packs Modbus bits (the first bit is the lowest bit of the first byte) into bytes and words, and takes raw bytes from a value.
	/// </summary>
	internal static class BitExtensions
	{
		public static byte[] GetBytes(this bool[] bits)
		{
			var bytes = new byte[(bits.Length + 7) / 8];
			for (int i = 0; i < bits.Length; i++)
			{
				if (bits[i])
					bytes[i / 8] |= (byte)(1 << (i % 8));
			}

			return bytes;
		}

		public static ushort[] GetUInt16(this bool[] bits)
		{
			var bytes = bits.GetBytes();
			var words = new ushort[(bytes.Length + 1) / 2];
			Buffer.BlockCopy(bytes, 0, words, 0, bytes.Length);
			return words;
		}

		public static uint[] GetUInt32(this bool[] bits)
		{
			var bytes = bits.GetBytes();
			var dwords = new uint[(bytes.Length + 3) / 4];
			Buffer.BlockCopy(bytes, 0, dwords, 0, bytes.Length);
			return dwords;
		}

		public static byte[] GetBytes(this object data) => data switch
		{
			byte[] bytes => bytes,
			sbyte[] sbytes => (byte[])(Array)sbytes,
			bool[] bits => bits.GetBytes(),
			byte value => new[] { value },
			sbyte value => new[] { unchecked((byte)value) },
			_ => throw new ArgumentException($"A {data.GetType()} is no byte value.", nameof(data)),
		};
	}
}
