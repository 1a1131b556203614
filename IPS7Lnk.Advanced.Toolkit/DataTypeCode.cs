internal enum DataTypeCode
{
	Byte = 0,
	Int16 = 1,
	Real = 2,
	BCD10 = 3,
	Word32 = 4,
	String = 5,
	Word8 = 6,
	Boolean = 7,
	Word16 = 8
}
