using Codabix.Configuration;
using System.Diagnostics;
using Lorvirix;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// A settings object which contains the persistent settings of a S7 Plugin Device Channel and its variables.
    /// </summary>
    public class S7PluginDeviceChannelSettings : CodabixSettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly S7PluginDeviceChannelSettingsSettings settings;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly S7PluginDeviceVariableSettingsCollection variables;

        public S7PluginDeviceChannelSettings()
        {
            settings = new S7PluginDeviceChannelSettingsSettings();
            variables = new S7PluginDeviceVariableSettingsCollection();
        }

        /// <summary>
        /// Gets the settings to open, validate and close the channel.
        /// </summary>
        public S7PluginDeviceChannelSettingsSettings Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// Gets the variables of the channel.
        /// </summary>
        public S7PluginDeviceVariableSettingsCollection Variables
        {
            get { return variables; }
        }

        public override void Read(CodabixSettingsData data)
        {
            base.Read(data);
            settings.Read(data);

            variables.Clear();
            foreach (CodabixSettingsData child in data.GetSections())
            {
                if ((child.Name ?? "Variable") == "Variable") { variables.Add(new S7PluginDeviceVariableSettings(child)); }
            }
        }

        public override void Write(CodabixSettingsData data)
        {
            base.Write(data);
            settings.Write(data);

            foreach (S7PluginDeviceVariableSettings variable in variables)
            {
                variable.Write(data.GetSection("Variable", CodabixSettingsSectionRetrievalOptions.Create));
            }
        }
    }
}
