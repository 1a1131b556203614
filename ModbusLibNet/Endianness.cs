namespace ModbusLibNet
{
	/// <summary>
	/// Order of the bytes in a word, of the words in a dword, of the dwords in a qword (Default: the client's setting).
	/// </summary>
	public enum Endianness
	{
		Default = 0,
		LittleEndian = 1,
		BigEndian = 2,
		Big = BigEndian
	}
}
