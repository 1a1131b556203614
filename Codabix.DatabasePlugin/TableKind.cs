internal sealed partial class TableKind
{
	readonly string _value;

	private TableKind(string value)
	{
		_value = value;
	}

	public static readonly TableKind Standard = new TableKind(StringTable.Get(-1632503856)),
	Extended = new TableKind(StringTable.Get(-1632503877)),
	Legacy = new TableKind(StringTable.Get(-1632503897));

	static TableKind[] _all =
		[
			Standard,
			Extended,
			Legacy
		];
}
