/// <summary>
/// Matchable expression over one value. ToString quotes string values, calls ToString on other
/// values, uses a fixed text for null, and wraps the result in a prefix chosen by isNegated.
/// </summary>
internal sealed class QuotedValueExpression : IMatchable
{
	private bool isNegated;

	private object value;

	public QuotedValueExpression(object value)
	{
		this.value = value;
	}

	public override string ToString()
	{
		string text = ResourceStrings.Get(-1055687035);
		if (value != null)
		{
			text = ((!(value is string)) ? value.ToString() : (ResourceStrings.Get(-1055687016) + value.ToString() + ResourceStrings.Get(-1055687016)));
		}
		if (isNegated)
		{
			return ResourceStrings.Get(-1055687024) + text + ResourceStrings.Get(-1055687082);
		}
		return ResourceStrings.Get(-1055686939) + text + ResourceStrings.Get(-1055687082);
	}
}
