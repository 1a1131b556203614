internal sealed partial class DataKind
{
	readonly string _value;

	/// <summary>
	/// The private constructor limits instances to the static values below, so a kind can be
	/// compared by reference.
	/// </summary>
	private DataKind(string value)
	{
		_value = value;
	}

	public static readonly DataKind Reader = new DataKind(StringTable.Get(-1632505836)),
	NonQuery = new DataKind(StringTable.Get(-1632505856)),
	Scalar = new DataKind(StringTable.Get(-1632505604));

	/// <summary>
	/// This array must come after the three fields, since static initializers run in textual order.
	/// </summary>
	static readonly DataKind[] _all =
		[
			Reader,
			NonQuery,
			Scalar
		];
}
