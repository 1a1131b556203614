using Beltanix.EntityModel;
using Beltanix.Web.Settings;

namespace Beltanix.RestInterfacePlugin
{
    [BeltanixEntity(Name = "Diagnostics", KeyType = BeltanixEntityKeyType.Automatic)]
    internal class DiagnosticsSettings : BeltanixEntityObject, IDiagnosticsSettings
    {
        [BeltanixEntity(
            DisplayName = "Logging Enabled",
            DefaultValue = false,
            Description = "Specifies if this channel logs diagnostic information into a \"< DeviceName >.< ChannelName >.Diagnostics.log\" file in the log directory (using \"Warning\" log category)..",
            Order = 0)]
        public bool LoggingEnabled { get => GetValue<bool>("LoggingEnabled", false); set => SetValue<bool>("LoggingEnabled", value); }
    }
}
