internal interface IProjectComponents
{
	ProgramDataBlock[] GetItems();

	NamedValueBase GetHeader();

	NullEntry GetFooter();
}
