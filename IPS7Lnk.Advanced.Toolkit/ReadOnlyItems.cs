/*
 * Read-only view over a list of connection slots that reflects later changes to that list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

internal sealed class ReadOnlyItems : ReadOnlyCollection<ConnectionSlot>
{
	public ReadOnlyItems(IList<ConnectionSlot> list) : base(list)
	{
	}
}
