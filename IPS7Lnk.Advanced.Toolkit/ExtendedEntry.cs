/// <summary>
/// Named value entry that passes an id, a name and eight integer values straight to NamedValueBase.
/// </summary>
internal sealed class ExtendedEntry : NamedValueBase
{
	public ExtendedEntry(int id, string name, int value1, int value2, int value3, int value4, int value5, int value6, int value7, int value8) : base(id, name, value1, value2, value3, value4, value5, value6, value7, value8)
	{
	}
}
