/*
 * Renders a composite of matchable items as text, joining them with underscores inside R/ and /R,
 * so items a and b give "R/a_b/R".
 */
using System.Runtime.CompilerServices;
using System.Text;
using IPS7Lnk.Advanced;

internal sealed class CompositeValue : CompositeExpression
{
	public CompositeValue(params IMatchable[] items) : base(items)
	{
	}

	public override string ToString()
	{
		ItemCollection items = this.GetItems();
		// With no items the base text is returned instead of an empty "R//R".
		if (items.Count == 0)
		{
			return base.ToString();
		}
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < items.Count; i++)
		{
			if (i > 0)
			{
				stringBuilder.Append("_");
			}
			stringBuilder.Append(items[i].ToString());
		}
		return "R/" + stringBuilder.ToString() + "/R";
	}
}
