/*
 * Defines a per-instance Codabix entity named Diagnostics with one setting, LoggingEnabled, whose
 * value is kept in the base entity's value store.
 */
using Codabix.Web.Settings;

namespace Codabix.SignalRInterfacePlugin;

using Codabix.EntityModel;

[CodabixEntity(Name = "Diagnostics", KeyType = CodabixEntityKeyType.Instance)]
internal class DiagnosticsSettings : CodabixEntityObject, IDiagnosticsSettings
{
    [CodabixEntity(DisplayName = "Logging Enabled", DefaultValue = false, Description = "Specifies if this channel logs diagnostic information into a \"< DeviceName >.< ChannelName >.Diagnostics.log\" file in the log directory (using \"Warning\" log category)..", Order = 0)]
    public bool LoggingEnabled
    {
        // Reads the stored value under the same key the setter writes, and falls back to false
        // when no value is stored.
        get => this.GetValue("LoggingEnabled", false);
        set => this.SetValue("LoggingEnabled", value);
    }
}
