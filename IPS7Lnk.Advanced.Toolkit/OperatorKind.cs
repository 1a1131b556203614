using IPS7Lnk.Advanced.ProjectModel;

internal enum OperatorKind
{
	OperationPanel = 0,
	ProgrammerDevice = 1,
	Other = 2
}
internal interface IIdentified
{
	System.Guid GetId();
}
internal enum S7DataType
{
	Bool = 1,
	Byte = 2,
	Char = 3,
	Int = 4,
	Word = 5,
	DInt = 6,
	DWord = 7,
	Real = 8,
	Double = 9,
	Date = 10,
	DateTime = 14,
	Time = 11,
	TimeOfDay = 12,
	String = 15
}
