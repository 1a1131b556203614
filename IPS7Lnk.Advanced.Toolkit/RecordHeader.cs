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
        public Int16 Flags;

        [FieldOffset( 4 )]
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        public Int32 Value;
    }


    RawHeader header;

    private RecordHeader( RawHeader value )
    {
        header = value;
    }

    public Int32 GetValue()
    {
        return header.Value;
    }

    public Int32 GetSize()
    {
        var size = Marshal.SizeOf( typeof( RawHeader ) );

        return size;
    }

    public Int32 GetFlags()
    {
        return header.Flags;
    }

    internal static RecordHeader Read( BinaryReader reader )
    {
        var size = Marshal.SizeOf( typeof( RawHeader ) );

        var data = reader.ReadBytes( size );

        if( data.Length != size )
            return null;

        var h = GCHandle.Alloc( data, GCHandleType.Pinned );

        var s = (RawHeader)Marshal.PtrToStructure( h.AddrOfPinnedObject(), typeof( RawHeader ) );

        h.Free();

        return new RecordHeader( s );
    }
}
