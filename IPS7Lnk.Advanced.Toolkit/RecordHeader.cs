/*
 * Reads a fixed 8-byte record header from a binary stream and exposes two fields: a 16-bit header
 * length at byte offset 2 and a 32-bit length at offset 4. Bytes 0 and 1 are not mapped.
 */
using System;
using System.IO;

using System.Diagnostics;
using System.Runtime.InteropServices;

internal sealed class RecordHeader
{
    [StructLayout( LayoutKind.Explicit, Size = 8, Pack = 1 )]
    private struct RawHeader
    {
        [FieldOffset( 2 )]
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        public Int16 HeaderLength;

        [FieldOffset( 4 )]
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        public Int32 Length;
    }


    RawHeader header;

    private RecordHeader( RawHeader value )
    {
        header = value;
    }

    public Int32 GetLength()
    {
        return header.Length;
    }

    public Int32 GetSize()
    {
        var size = Marshal.SizeOf( typeof( RawHeader ) );

        return size;
    }

    public Int32 GetHeaderLength()
    {
        return header.HeaderLength;
    }

    internal static RecordHeader Read( BinaryReader reader )
    {
        var size = Marshal.SizeOf( typeof( RawHeader ) );

        var data = reader.ReadBytes( size );

        // A short read, as at end of stream, returns null instead of a partial header.
        if( data.Length != size )
            return null;

        // Pinning keeps the array from moving while its address is read. The fields come out in
        // the machine's native byte order.
        var handle = GCHandle.Alloc( data, GCHandleType.Pinned );

        var raw = (RawHeader)Marshal.PtrToStructure( handle.AddrOfPinnedObject(), typeof( RawHeader ) );

        handle.Free();

        return new RecordHeader( raw );
    }
}
