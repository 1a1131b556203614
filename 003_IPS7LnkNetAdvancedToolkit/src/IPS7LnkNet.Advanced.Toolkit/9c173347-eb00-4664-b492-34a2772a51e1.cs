using System.Collections.Generic;
using System.Collections.ObjectModel;
using IPS7Lnk.Advanced.Net.Sockets.Sniffing;

internal sealed class ReadOnlyItems : ReadOnlyCollection<ConnectionSlot>
{
	public ReadOnlyItems(IList<ConnectionSlot> list) : base(list)
	{
	}
}
