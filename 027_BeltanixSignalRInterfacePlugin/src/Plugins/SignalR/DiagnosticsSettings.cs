using Beltanix.Web.Settings;

namespace Beltanix.SignalRInterfacePlugin;

using Beltanix.EntityModel;

[BeltanixEntity(Name = "Diagnostics", KeyType = BeltanixEntityKeyType.Instance)]
internal class DiagnosticsSettings : BeltanixEntityObject, IDiagnosticsSettings
{
    [BeltanixEntity(DisplayName = "Logging Enabled", DefaultValue = false, Description = "Specifies if this channel logs diagnostic information into a \"< DeviceName >.< ChannelName >.Diagnostics.log\" file in the log directory (using \"Warning\" log category)..", Order = 0)]
    public bool LoggingEnabled
    {
        get => this.GetValue("LoggingEnabled", false);
        set => this.SetValue("LoggingEnabled", value);
    }
}
