/*
 * Reads a fixed 32-byte binary header from a BinaryReader by pinning the bytes and marshalling
 * them into an explicit-layout struct. It then derives a calendar date from the year offset, month
 * and day bytes. Header length, record count and record length are exposed as read; a short read
 * yields null instead of a header.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

internal sealed class RecordDateHeader
{
	/// <summary>
	/// Field offsets fix the byte positions in the header; bytes 12 and 13 map to no field.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Pack=1, Size=32)]
	private struct RecordDateHeaderLayout
	{
		[FieldOffset(0)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte Flag;

		[FieldOffset(1)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte YearOffset;

		[FieldOffset(2)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte Month;

		[FieldOffset(3)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte Day;

		[FieldOffset(4)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public uint RecordCount;

		[FieldOffset(8)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public ushort HeaderLength;

		[FieldOffset(10)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public ushort RecordLength;

		[FieldOffset(14)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte Level;

		[FieldOffset(15)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte Category;

		[FieldOffset(16)]
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=12)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private byte[] Reserved;

		[FieldOffset(28)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte Revision;

		[FieldOffset(29)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public byte Status;

		[FieldOffset(30)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ushort Padding;
	}

	private DateTime date;

	private RecordDateHeaderLayout header;

	private RecordDateHeader(RecordDateHeaderLayout layout)
	{
		header = layout;
		// The year is 1900 plus YearOffset, which covers 1900 through 2155. An out-of-range month,
		// or a day past DaysInMonth such as day 31 in month 4, gives DateTime.MinValue instead of
		// throwing.
		if (header.Month < 1 || header.Month > 12 || header.Day < 1 || header.Day > DateTime.DaysInMonth(header.YearOffset + 1900, header.Month))
		{
			date = DateTime.MinValue;
		}
		else
		{
			date = new DateTime(header.YearOffset + 1900, header.Month, header.Day);
		}
	}

	public int GetHeaderLength()
	{
		return header.HeaderLength;
	}

	public DateTime GetDate()
	{
		return date;
	}

	public long GetRecordCount()
	{
		return header.RecordCount;
	}

	public int GetRecordLength()
	{
		return header.RecordLength;
	}

	internal static RecordDateHeader Read(BinaryReader reader)
	{
		// SizeOf returns 32 because of the struct's declared Size; ReadBytes returns fewer bytes
		// at the end of the stream, and that case yields null.
		int size = Marshal.SizeOf(typeof(RecordDateHeaderLayout));
		byte[] data = reader.ReadBytes(size);
		if (data.Length == size)
		{
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			RecordDateHeaderLayout layout = (RecordDateHeaderLayout)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(RecordDateHeaderLayout));
			handle.Free();
			return new RecordDateHeader(layout);
		}
		return null;
	}
}
