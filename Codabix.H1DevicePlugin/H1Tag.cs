/*
 * Describes a typed data item at an H1 address, with its size stored in bits and in whole bytes.
 */
using System;
using Lorvirix;

internal sealed partial class H1Tag
{
    private readonly H1Address address;
    private readonly H1DataLayout layout;
    private readonly Type type;
    private readonly int count;
    private readonly int byteLength;
    private readonly int bitLength;

    public H1Tag(H1Address address, H1DataLayout layout, Type type, int count = 1)
    {
        Guard.DenyNull(address, nameof(address), recursive: false);
        this.address = address;
        this.layout = layout;
        this.type = type;
        this.count = count;
        this.bitLength = GetBitLength(layout, count);
        // Bytes round up: 9 bits give (9 + 7) / 8 = 2 bytes, and 16 bits also give 2.
        this.byteLength = (this.bitLength + 7) / 8;
    }
}
