/*
 * Reads one 32-byte entry descriptor from a BinaryReader by marshalling it into an explicit-layout
 * struct. It exposes the entry's name, kind, data offset, length and decimal count; a short read
 * yields null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

internal sealed class StorageEntry
{
	/// <summary>
	/// Offsets fix the byte positions: the name is in bytes 0 to 10, the kind at 11, a 32-bit
	/// offset at 12, and the one-byte length (0 to 255) and decimal count at 16 and 17. Bytes 24 to
	/// 30 map to no field.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Pack=1, Size=32)]
	private struct StorageEntryLayout
	{
		[FieldOffset(0)]
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=11)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte[] NameBytes;

		[FieldOffset(11)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public DbfFieldType EntryKind;

		[FieldOffset(12)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public uint Offset;

		[FieldOffset(16)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte Length;

		[FieldOffset(17)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte DecimalCount;

		[FieldOffset(18)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ushort Reserved1;

		[FieldOffset(20)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte Attributes;

		[FieldOffset(21)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ushort Reserved2;

		[FieldOffset(23)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte Extra;

		[FieldOffset(31)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte Tail;
	}

	private string name;

	private StorageEntryLayout entry;

	private StorageEntry(StorageEntryLayout layout)
	{
		entry = layout;
		// The 11 name bytes are decoded as ASCII and only trailing NUL characters are trimmed, so
		// a padded name yields just its text.
		name = Encoding.ASCII.GetString(entry.NameBytes).TrimEnd(new char[1]);
	}

	public int GetLength()
	{
		return entry.Length;
	}

	public string GetName()
	{
		return name;
	}

	public long GetOffset()
	{
		return entry.Offset;
	}

	public int GetDecimalCount()
	{
		return entry.DecimalCount;
	}

	public DbfFieldType GetEntryKind()
	{
		return entry.EntryKind;
	}

	internal static StorageEntry Read(BinaryReader reader)
	{
		int size = Marshal.SizeOf(typeof(StorageEntryLayout));
		byte[] data = reader.ReadBytes(size);
		if (data.Length == size)
		{
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			StorageEntryLayout layout = (StorageEntryLayout)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(StorageEntryLayout));
			handle.Free();
			return new StorageEntry(layout);
		}
		return null;
	}

	public override string ToString()
	{
		// Shows the name, kind and length through a resource format string.
		return string.Format(ResourceStrings.caa(-1055691580), name, GetEntryKind(), GetLength());
	}
}
