internal sealed partial class ArgumentList
{
	/// <summary>
	/// The list is stored by reference as given, with no copy taken.
	/// </summary>
	readonly IReadOnlyList<(string field, object value)> _columnValuePairs;

	public ArgumentList(IReadOnlyList<(string field, object value)> columnValuePairs)
	{
		_columnValuePairs = columnValuePairs;
	}
}
