using System.Collections.Generic;
using IPS7Lnk.Advanced;

internal partial class ObservedValue : TimedRefresher
{
    private IPlcValue value;
    private Dictionary<PlcDeviceConnection, object> connections;

    public ObservedValue(string name, IPlcValue value) : base(name)
    {
        // A null value is rejected before any subscription is made.
        Guard.NotNull(value, ResourceStrings.GetString(-1055687581), false);

        this.value = value;
        // The Changed handler references this object, so it stays reachable as long as the value
        // is.
        this.value.Changed += new ValueChangedEventHandler(OnValueChanged);
        connections = new Dictionary<PlcDeviceConnection, object>();
    }

    public override string ToString()
    {
        return string.Format(ResourceStrings.GetString(-1055687561), base.ToString(), value);
    }
}
