internal sealed partial class DataKind
{
	readonly string _value;

	private DataKind(string value)
	{
		_value = value;
	}

	public static readonly DataKind Primary = new DataKind(StringTable.Get(-1632505836)),
	Secondary = new DataKind(StringTable.Get(-1632505856)),
	Tertiary = new DataKind(StringTable.Get(-1632505604));

	static readonly DataKind[] _byCappedInOperationType =
		[
			Primary,
			Secondary,
			Tertiary
		];
}
