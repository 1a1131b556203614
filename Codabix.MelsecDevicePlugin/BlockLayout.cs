/*
 * Describes the size of a block of values at a device address: the constructor keeps the address,
 * value type and element count, and derives its bit and byte counts from them.
 */
using System;

internal sealed partial class BlockLayout
{
	private readonly DeviceAddress deviceAddress;

	private readonly AddressInfo address;

	private readonly System.Type valueType;

	private readonly int count;

	private readonly int byteCount;

	private readonly int bitCount;

	public BlockLayout(DeviceAddress model, AddressInfo address, System.Type valueType, int count = 1)
	{
		Lorvirix.Guard.DenyNull(model, "model", false);
		this.deviceAddress = model;
		this.address = address;
		this.valueType = valueType;
		this.count = count;
		bitCount = GetBitCount(address, count);
		// Bits are rounded up to whole bytes, e.g. 10 bits give (10 + 7) / 8 = 2 bytes.
		byteCount = (bitCount + 7) / 8;
	}
}
