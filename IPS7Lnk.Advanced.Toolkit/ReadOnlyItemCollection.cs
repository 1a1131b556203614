/*
 * Read-only view over a ProjectEntryBase list; changes to the wrapped list show through.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

[Preserve]
internal sealed class ReadOnlyItemCollection : ReadOnlyCollection<ProjectEntryBase>
{
	public ReadOnlyItemCollection(IList<ProjectEntryBase> list)
		: base(list)
	{
	}
}
