/*
 * Binds a node to a settings entry found by section and key, with a default value.
 */
using Codabix;

internal sealed partial class SettingsNode : NodeBinding
{
	readonly string _section;
	readonly string _default;
	readonly string _key;
	/// <summary>
	/// _read starts false on every new instance.
	/// </summary>
	bool _read = false;

	public SettingsNode(string jobId, ICodabixNode node, string section, string defaultValue, string key)
		: base(jobId, node)
	{
		_section = section;
		_default = defaultValue;
		_key = key;
	}
}
