internal sealed partial class TableKind
{
	readonly string _value;

	/// <summary>
	/// The private constructor limits instances to the three static values below.
	/// </summary>
	private TableKind(string value)
	{
		_value = value;
	}

	public static readonly TableKind Abort = new TableKind(StringTable.Get(-1632503856)),
	Break = new TableKind(StringTable.Get(-1632503877)),
	Continue = new TableKind(StringTable.Get(-1632503897));

	/// <summary>
	/// _all must follow the three fields, because static initializers run in textual order.
	/// </summary>
	static TableKind[] _all =
		[
			Abort,
			Break,
			Continue
		];
}
