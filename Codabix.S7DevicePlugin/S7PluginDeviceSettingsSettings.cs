using Codabix.Configuration;
using Lorvirix;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// A settings object which contains persistent settings to open, validate and close a S7 Plugin Device.
    /// </summary>
    public partial class S7PluginDeviceSettingsSettings : CodabixSettings
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="S7PluginDeviceSettingsSettings"/> class.
        /// </summary>
        /// <param name="data">A <see cref="CodabixSettingsData"/> object which is used to initialize this new one.</param>
        public S7PluginDeviceSettingsSettings(CodabixSettingsData data) : this()
        {
            Guard.DenyNull(data, nameof(data));

            Read(data);
        }

        /// <summary>
        /// Reads this object from the specified <see cref="CodabixSettingsData"/> object.
        /// </summary>
        /// <param name="data">The <see cref="CodabixSettingsData" /> object to read from.</param>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="data"/> is <see langword="null" />.</exception>
        public override void Read(CodabixSettingsData data)
        {
            base.Read(data);
        }

        /// <summary>
        /// Writes this object to the specified <see cref="CodabixSettingsData"/> object.
        /// </summary>
        /// <param name="data">The <see cref="CodabixSettingsData" /> object to write to.</param>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="data"/> is <see langword="null" />.</exception>
        public override void Write(CodabixSettingsData data)
        {
            base.Write(data);
        }
    }


}

namespace Codabix.S7DevicePlugin
{
    public partial class S7PluginDeviceSettingsSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="S7PluginDeviceSettingsSettings"/> class.
        /// </summary>
        public S7PluginDeviceSettingsSettings()
        {
        }
    }
}
