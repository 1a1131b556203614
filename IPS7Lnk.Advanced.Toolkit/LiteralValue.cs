/*
 * Holds a single value for matching and prints it with a sign inside R/ and /R.
 */
using IPS7Lnk.Advanced;

internal sealed class LiteralValue : IMatchable
{
	public LiteralValue(object value)
	{
		this.value = value;
	}

	public override string ToString()
	{
		// isPositive picks "+" or "-"; a null value prints "Idn" and strings are quoted, so "ab"
		// with isPositive false gives R/-"ab"/R.
		string text = null;
		if (this.isPositive)
		{
			text = "+";
		}
		else
		{
			text = "-";
		}
		if (this.value == null)
		{
			text += "Idn";
		}
		else if (this.value is string)
		{
			text = text + "\"" + this.value.ToString() + "\"";
		}
		else
		{
			text += this.value.ToString();
		}
		if (this.isExact)
		{
			return "R/" + text + "/R";
		}
		return "R/" + text + "/R";
	}

	private bool isPositive;

	private bool isExact;

	private object value;
}
