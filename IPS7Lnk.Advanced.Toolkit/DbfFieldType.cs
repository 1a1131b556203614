using System;

internal enum DbfFieldType : byte
{
	Character = 67,
	Number = 78,
	Logical = 76,
	Date = 68,
	Memo = 77,
	FloatingPoint = 70,
	Binary = 66,
	General = 71,
	Picture = 80,
	Currency = 89,
	DateTime = 84,
	Integer = 73,
	Variant = 86,
	SqlVariant = 88,
	Timestamp = 64,
	Double = 79,
	AutoIncrement = 43
}
