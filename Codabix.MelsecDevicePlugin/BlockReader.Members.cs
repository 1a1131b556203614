using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

internal sealed partial class BlockReader
{
	/// <summary>
	/// One read of the device: a range of points (bits) or of words of one device, and the values that lie in it.
	/// For word access the range counts points too: a word of a bit device spans 16 points.
	/// </summary>
	private sealed partial class BlockEntry
	{
		public BlockEntry(IBlockValue value)
		{
			Values.Add(value);
			var layout = value.GetLayout();
			var address = layout.GetDeviceAddress();
			Code = address.Code;
			Bits = address.IsBit && layout.GetAddressInfo() == AddressInfo.Bit;
			offset = address.Address;
			length = Bits ? layout.GetElementCount() : Words(layout) * PointsPerWord;
		}

		public DeviceCode Code { get; }

		public bool Bits { get; }

		public List<IBlockValue> Values { get; } = new();

		public int Offset => offset;

		public int End => offset + length;

		private int PointsPerWord => Values[0].GetLayout().GetDeviceAddress().IsBit ? 16 : 1;

		/// <summary>Takes the entry in when it overlaps or adjoins this one.</summary>
		public bool TryMerge(BlockEntry other)
		{
			if (other.Code != Code || other.Bits != Bits || other.offset > End)
			{
				return false;
			}

			length = Math.Max(End, other.End) - offset;
			Values.AddRange(other.Values);
			return true;
		}

		/// <summary>Reads the block and hands each value its part (or the block's error).</summary>
		public void Read(MelsecQjSession session)
		{
			if (Bits)
			{
				var bits = new byte[length];
				error = session.ReadBits(Code, offset, bits);
				values = bits;
			}
			else
			{
				var words = new short[length / PointsPerWord];
				error = session.ReadWords(Code, offset, words);
				values = words;
			}

			foreach (var value in Values)
			{
				value.SetOutcome(new ReadOutcome(error));
				if (error is null)
				{
					value.SetValue(Decode(value));
				}
			}
		}

		private object Decode(IBlockValue value)
		{
			var layout = value.GetLayout();
			var address = layout.GetDeviceAddress();
			var start = Bits ? address.Address - offset : (address.Address - offset) / PointsPerWord;
			var elements = Array.CreateInstance(layout.GetValueType(), layout.GetElementCount());
			for (var i = 0; i < elements.Length; i++)
			{
				object element;
				if (Bits)
				{
					element = ((byte[])values)[start + i] != 0;
				}
				else
				{
					var words = (short[])values;
					element = layout.GetAddressInfo() switch
					{
						AddressInfo.Bit => (words[start + ((address.Bit ?? 0) + i) / 16] >> ((address.Bit ?? 0) + i) % 16 & 1) != 0,
						AddressInfo.Word => words[start + i],
						AddressInfo.DoubleWord => MemoryMarshal.Cast<short, int>(words.AsSpan(start + 2 * i, 2))[0],
						_ => MemoryMarshal.Cast<short, float>(words.AsSpan(start + 2 * i, 2))[0]
					};
				}

				elements.SetValue(element switch
				{
					short s when layout.GetValueType() == typeof(ushort) => (ushort)s,
					int n when layout.GetValueType() == typeof(uint) => (uint)n,
					_ => element
				}, i);
			}

			return value is IBlockList ? elements : elements.GetValue(0);
		}

		private static int Words(BlockLayout layout)
		{
			var bit = layout.GetDeviceAddress().Bit ?? 0;
			return (bit + layout.GetBitCount() + 15) / 16;
		}
	}

	private sealed partial class SortedEntries
	{
		private static int CompareEntries(BlockEntry x, BlockEntry y)
		{
			var result = x.Code.CompareTo(y.Code);
			if (result == 0)
			{
				result = x.Bits.CompareTo(y.Bits);
			}

			return result != 0 ? result : x.Offset.CompareTo(y.Offset);
		}

		/// <summary>The blocks to read: the entries sorted by device and address, overlapping or adjoining ones merged.</summary>
		public static List<BlockEntry> Merge(IEnumerable<BlockEntry> entries)
		{
			var blocks = new List<BlockEntry>();
			foreach (var entry in entries.OrderBy(e => e, entryComparer))
			{
				if (blocks.Count == 0 || !blocks[^1].TryMerge(entry))
				{
					blocks.Add(entry);
				}
			}

			return blocks;
		}
	}

	/// <summary>Opens the session if needed and checks that the PLC answers.</summary>
	public string CheckConnection()
	{
		session.Open();
		isInitial = false;
		return session.ReadSystemInfo();
	}

	/// <summary>
	/// Reads the values from the device in blocks: values of one device that overlap or adjoin are read with one call.
	/// When a block of several values fails, its values are read one by one, so that one bad address spoils only itself.
	/// </summary>
	public void ReadValuesFromDevice(IEnumerable<IBlockValue> values)
	{
		ObjectDisposedException.ThrowIf(isDisposed, this);
		foreach (var block in SortedEntries.Merge(values.Select(v => new BlockEntry(v))))
		{
			block.Read(session);
			if (block.Values.Count > 1 && block.Values[0].GetOutcome().GetException() is not null)
			{
				foreach (var value in block.Values)
				{
					new BlockEntry(value).Read(session);
				}
			}
		}
	}

	/// <summary>Writes a value (with its element type and count) to the device; a bit of a word is read, changed and written back.</summary>
	public void WriteValue(IBlockValue value, object data)
	{
		ObjectDisposedException.ThrowIf(isDisposed, this);
		var layout = value.GetLayout();
		var address = layout.GetDeviceAddress();
		var type = layout.GetValueType();
		var elements = data is Array array ? array : new[] { data };
		if (elements.Length != layout.GetElementCount())
		{
			throw new ArgumentException($"The value has {elements.Length} elements, the address {layout.GetElementCount()}.");
		}

		T[] Elements<T>() => elements.Cast<object>().Select(e => (T)Convert.ChangeType(e, typeof(T))).ToArray();

		ProtocolException error;
		switch (layout.GetAddressInfo())
		{
			case AddressInfo.Bit when address.IsBit:
				error = session.WriteBits(address.Code, address.Address, Elements<bool>().Select(b => (byte)(b ? 1 : 0)).ToArray());
				break;
			case AddressInfo.Bit:
				var words = new short[(address.Bit.Value + elements.Length + 15) / 16];
				error = session.ReadWords(address.Code, address.Address, words);
				if (error is null)
				{
					var bits = Elements<bool>();
					for (var i = 0; i < bits.Length; i++)
					{
						var n = address.Bit.Value + i;
						words[n / 16] = (short)(bits[i] ? words[n / 16] | 1 << n % 16 : words[n / 16] & ~(1 << n % 16));
					}

					error = session.WriteWords(address.Code, address.Address, words);
				}

				break;
			case AddressInfo.Word:
				error = session.WriteWords(address.Code, address.Address, type == typeof(ushort) ? Elements<ushort>().Select(u => (short)u).ToArray() : Elements<short>());
				break;
			case AddressInfo.DoubleWord:
				error = session.WriteDoubleWords(address.Code, address.Address, type == typeof(uint) ? Elements<uint>().Select(u => (int)u).ToArray() : Elements<int>());
				break;
			default:
				error = session.WriteReals(address.Code, address.Address, Elements<float>());
				break;
		}

		if (error is not null)
		{
			throw error;
		}
	}

	private void Dispose(bool disposing)
	{
		if (isDisposed)
		{
			return;
		}

		isDisposed = true;
		if (disposing)
		{
			session.Dispose();
		}
	}
}
