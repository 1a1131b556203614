using Codabix;

internal sealed partial class SettingsNode : NodeBinding
{
	readonly string _idColumnName;
	readonly string _nameColumnName;
	readonly string _valueColumnName;
	bool _read = false;

	public SettingsNode(string jobId, ICodabixNode node, string idColumnName, string nameColumnName, string valueColumnName)
		: base(jobId, node)
	{
		_idColumnName = idColumnName;
		_nameColumnName = nameColumnName;
		_valueColumnName = valueColumnName;
	}
}
