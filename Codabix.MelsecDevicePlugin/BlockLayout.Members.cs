using System;

internal sealed partial class BlockLayout
{
	/// <summary>The bits that <paramref name="count"/> elements of the given access take.</summary>
	public static int GetBitCount(AddressInfo address, int count)
	{
		return address switch
		{
			AddressInfo.Bit => count,
			AddressInfo.Word => 16 * count,
			_ => 32 * count
		};
	}

	public int GetElementCount()
	{
		return count;
	}

	public int GetBitCount()
	{
		return bitCount;
	}

	public DeviceAddress GetDeviceAddress()
	{
		return deviceAddress;
	}

	public AddressInfo GetAddressInfo()
	{
		return address;
	}

	public Type GetValueType()
	{
		return valueType;
	}
}
