/*
 * Ties a named TimedRefresher to one PlcBoolean and hooks its Changed event on construction;
 * isEnabled copies the static DefaultValue at that moment, so later changes to DefaultValue affect
 * only items created afterwards.
 */
using IPS7Lnk.Advanced;

internal sealed partial class BooleanValueItem : TimedRefresher
{
	private bool isInitialized;

	private bool isEnabled;

	private PlcBoolean value;

	public static bool DefaultValue = true;

	public BooleanValueItem(string name, PlcAddress address)
		: this(name, new PlcBoolean(address))
	{
	}

	public BooleanValueItem(string name, PlcBoolean value)
		: base(name)
	{
		this.value = value;
		this.value.Changed += OnValueChanged;
		isInitialized = true;
		isEnabled = DefaultValue;
	}

	public override string ToString()
	{
		return string.Format(ResourceStrings.Get(-1055687147), base.ToString(), value, isEnabled);
	}
}
