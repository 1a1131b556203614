/*
 * Holds a title with a sequence of configuration descriptors. The sequence is stored as passed, so
 * a lazy sequence is enumerated again on each read of Entries.
 */
using System.Diagnostics;
using System.Collections.Generic;


namespace Codabix.NodeConfiguration.AttachedNodeConfiguration;


public class CodabixAttachedNodeConfiguration
{
	public CodabixAttachedNodeConfiguration(string title, IEnumerable<ICodabixNodeConfigurationDescriptor> entries)
	{
		this.title = title;
		this.entries = entries;
	}

	public string Title => this.title;
	public IEnumerable<ICodabixNodeConfigurationDescriptor> Entries => this.entries;


	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly string title;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly IEnumerable<ICodabixNodeConfigurationDescriptor> entries;
}
