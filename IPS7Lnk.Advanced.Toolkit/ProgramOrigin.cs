internal enum ProgramOrigin
{
	Siemens = 0,
	Virtual = 1
}
internal enum OriginKind
{
	Virtual = 0,
	Siemens = 1
}
