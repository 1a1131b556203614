/*
 * Pairs a display name with the value it stands for; the value is stored as an untyped object, and
 * no checks are made on either argument.
 */
using System.Diagnostics;

namespace Codabix.NodeConfiguration.AttachedNodeConfiguration;


public class CodabixNodeConfigurationEnumValue
{
	public CodabixNodeConfigurationEnumValue(string displayName, object value)
	{
		this.displayName = displayName;
		this.value = value;
	}

	public string DisplayName => this.displayName;
	public object Value => this.value;


	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly string displayName;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly object value;
}
