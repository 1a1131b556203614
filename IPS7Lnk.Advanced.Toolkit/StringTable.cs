/// <summary>
/// Abstract base declaring twelve private read-only string fields and a protected parameterless
/// constructor for derived classes.
/// </summary>
[Preserve]
internal abstract class StringTable
{
	protected StringTable()
	{
	}

	private readonly string text1;

	private readonly string text2;

	private readonly string text3;

	private readonly string text4;

	private readonly string text5;

	private readonly string text6;

	private readonly string text7;

	private readonly string text8;

	private readonly string text9;

	private readonly string text10;

	private readonly string text11;

	private readonly string text12;
}
