internal sealed partial class NullEntry : AbstractBlock
{
	public NullEntry(int number, string name, string text) : base(number)
	{
		this.name = name;
		this.text = text;
		this.blocks = new BlockCollection();
	}

	/// <summary>
	/// A single static instance with number 0 and empty name and text, created when the type is
	/// initialized.
	/// </summary>
	public static readonly NullEntry Empty = new NullEntry(0, string.Empty, string.Empty);

	private string name;

	private int index;

	private string text;

	private BlockCollection blocks;

	public override string ToString()
	{
		// Prints the name, the text in single quotes, then GetDetails' text; for example, "Main:
		// 'start'" followed by the details.
		return string.Format("{0}: '{1}'{2}", new object[]
		{
			this.name,
			this.text,
			this.GetDetails()
		});
	}
}
