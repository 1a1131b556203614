internal enum BlockType
{
	UserDefinedType = 0,
	OrganizationBlock = 8,
	DataBlock = 10,
	SystemDataBlock = 11,
	Function = 12,
	SystemFunction = 13,
	FunctionBlock = 14,
	SystemFunctionBlock = 15,
	VariableTable = 27
}
