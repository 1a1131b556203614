/*
 * Stores the diagnostics-logging switch as a Codabix entity with an automatically assigned key;
 * the flag goes through the base class's GetValue/SetValue under the key "LoggingEnabled".
 */
using Codabix.EntityModel;
using Codabix.Web.Settings;

namespace Codabix.RestInterfacePlugin
{
    [CodabixEntity(Name = "Diagnostics", KeyType = CodabixEntityKeyType.Automatic)]
    internal class DiagnosticsSettings : CodabixEntityObject, IDiagnosticsSettings
    {
        /// <summary>
        /// Both accessors must use the same key string, and reads fall back to false, matching the
        /// attribute default.
        /// </summary>
        [CodabixEntity(
            DisplayName = "Logging Enabled",
            DefaultValue = false,
            Description = "Specifies if this channel logs diagnostic information into a \"< DeviceName >.< ChannelName >.Diagnostics.log\" file in the log directory (using \"Warning\" log category)..",
            Order = 0)]
        public bool LoggingEnabled { get => GetValue<bool>("LoggingEnabled", false); set => SetValue<bool>("LoggingEnabled", value); }
    }
}
