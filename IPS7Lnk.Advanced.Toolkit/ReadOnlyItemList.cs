/*
 * A ReadOnlyCollection view over a list of TypedAddress items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

internal sealed class ReadOnlyItemList : ReadOnlyCollection<TypedAddress>
{
	public ReadOnlyItemList(IList<TypedAddress> list)
		: base(list)
	{
	}
}
