internal sealed partial class IndexPair
{
	public IndexPair(int first, int second)
	{
		this.first = first;
		this.second = second;
	}

	public override string ToString()
	{
		// The format string is looked up in the resource table by key, and first and second are
		// passed as its two format arguments.
		return string.Format(ResourceStrings.GetString(-1055693444), this.first, this.second);
	}

	private int first;

	private int second;
}
