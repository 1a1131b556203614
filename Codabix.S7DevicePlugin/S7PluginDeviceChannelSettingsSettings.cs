using Codabix.Configuration;
using System.Diagnostics;
using Lorvirix;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// A settings object which contains persistent settings to open, validate and close a S7 Plugin Device Channel.
    /// </summary>
    public class S7PluginDeviceChannelSettingsSettings : CodabixSettings
    {
        /// <summary>
        /// The default channel type.
        /// </summary>
        public static readonly S7DeviceChannelChannelType DefaultChannelType = S7DeviceChannelChannelType.OperationPanel;

        /// <summary>
        /// The default device type.
        /// </summary>
        public static readonly S7DeviceChannelDeviceType DefaultDeviceType = S7DeviceChannelDeviceType.S7300;

        /// <summary>
        /// The default date/time interpretation.
        /// </summary>
        public static readonly S7DeviceChannelDateTimeInterpretation DefaultDateTimeInterpretation = S7DeviceChannelDateTimeInterpretation.Utc;

        /// <summary>
        /// The default address of the S7 device to connect.
        /// </summary>
        public static readonly string DefaultAddress = $"127.0.0.1";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string address;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private S7DeviceChannelChannelType channelType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private S7DeviceChannelDeviceType deviceType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private S7DeviceChannelDateTimeInterpretation dateTimeInterpretation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int rack;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int slot;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool solveSiemensPduBug;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isSimulation;

        /// <summary>
        /// Initializes a new instance of the <see cref="S7PluginDeviceChannelSettingsSettings"/> class.
        /// </summary>
        public S7PluginDeviceChannelSettingsSettings()
        {
            // These defaults must match the checks in Write: rack 0 and slot 2 are omitted there
            // and come back from here when the key is absent.
            channelType = DefaultChannelType;
            deviceType = DefaultDeviceType;
            dateTimeInterpretation = DefaultDateTimeInterpretation;
            address = DefaultAddress;
            rack = 0;
            // A slot of 2 is the default, not 0; Write treats only 2 as "nothing to store".
            slot = 2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="S7PluginDeviceChannelSettingsSettings"/> class.
        /// </summary>
        /// <param name="data">A <see cref="CodabixSettingsData"/> object which is used to initialize this new one.</param>
        public S7PluginDeviceChannelSettingsSettings(CodabixSettingsData data) : this()
        {
            // Checked here because Read dereferences data before any guard of its own.
            Guard.DenyNull(data, nameof(data));

            // Runs after this() so that any key missing from data keeps the constructor default.
            Read(data);
        }

        /// <summary>
        /// Gets or sets the address of the S7 device to connect.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="value"/> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">Thrown, if <paramref name="value"/> is empty.</exception>
        public string Address
        {
            get { return address; }
            // Rejects both null and empty text, so Read throws on a stored empty address instead
            // of keeping it.
            set { Guard.DenyNullOrEmpty(value, nameof(value)); address = value; }
        }

        /// <summary>
        /// Gets or sets the channel type.
        /// </summary>
        public S7DeviceChannelChannelType ChannelType
        {
            get { return channelType; }
            set { channelType = value; }
        }

        /// <summary>
        /// Gets or sets the date/time interpretation.
        /// </summary>
        public S7DeviceChannelDateTimeInterpretation DateTimeInterpretation
        {
            get { return dateTimeInterpretation; }
            set { dateTimeInterpretation = value; }
        }

        /// <summary>
        /// Gets or sets the device type.
        /// </summary>
        public S7DeviceChannelDeviceType DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }

        /// <summary>
        /// Gets or sets the S7 device rack number, where the CPU is.
        /// </summary>
        public int Rack
        {
            get { return rack; }
            // Only 0 to 65535 is accepted; Read goes through this setter, so a stored value
            // outside the range makes Read throw.
            set { Guard.DenyOutOfRange(value, nameof(value), 0, 65535); rack = value; }
        }

        /// <summary>
        /// Gets or sets the S7 device slot number, where the CPU is.
        /// </summary>
        public int Slot
        {
            get { return slot; }
            set { Guard.DenyOutOfRange(value, nameof(value), 0, 65535); slot = value; }
        }

        /// <summary>
        /// Gets or sets whether the Siemens PDU bug should be solved.
        /// </summary>
        public bool SolveSiemensPduBug
        {
            get { return solveSiemensPduBug; }
            set { solveSiemensPduBug = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the device should be updated according to a simulation.
        /// </summary>
        public bool IsSimulation
        {
            get { return isSimulation; }
            set { isSimulation = value; }
        }

        /// <summary>
        /// Copies this object.
        /// </summary>
        /// <returns>The copied <see cref="S7PluginDeviceChannelSettingsSettings"/> object.</returns>
        public S7PluginDeviceChannelSettingsSettings Copy()
        {
            // Copy assigns fields directly and skips the setter guards; the source values already
            // passed them.
            S7PluginDeviceChannelSettingsSettings result = new S7PluginDeviceChannelSettingsSettings();

            result.address = address;
            result.channelType = channelType;
            result.deviceType = deviceType;
            result.dateTimeInterpretation = dateTimeInterpretation;
            result.rack = rack;
            result.slot = slot;
            result.solveSiemensPduBug = solveSiemensPduBug;
            result.isSimulation = isSimulation;

            return result;
        }

        /// <summary>
        /// Reads this object from the specified <see cref="CodabixSettingsData"/> object.
        /// </summary>
        /// <param name="data">The <see cref="CodabixSettingsData" /> object to read from.</param>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="data"/> is <see langword="null" />.</exception>
        public override void Read(CodabixSettingsData data)
        {
            // Base data is read first; the keys below are all read from the same data object.
            base.Read(data);

            // Every key falls back to the value this instance already holds. Read does not reset
            // to defaults, so on a reused instance a key that Write cleared keeps the old value
            // instead of returning to 0, 2 or false.
            Address = data.GetValue(nameof(Address), address);
            ChannelType = data.GetValue(nameof(ChannelType), channelType);
            DeviceType = data.GetValue(nameof(DeviceType), deviceType);
            DateTimeInterpretation = data.GetValue(nameof(DateTimeInterpretation), dateTimeInterpretation);
            // Uses the property, not the field, so the range check applies to persisted values.
            Rack = data.GetValue(nameof(Rack), rack);
            Slot = data.GetValue(nameof(Slot), slot);
            SolveSiemensPduBug = data.GetValue(nameof(SolveSiemensPduBug), solveSiemensPduBug);
            IsSimulation = data.GetValue(nameof(IsSimulation), isSimulation);
        }

        /// <summary>
        /// Writes this object to the specified <see cref="CodabixSettingsData"/> object.
        /// </summary>
        /// <param name="data">The <see cref="CodabixSettingsData" /> object to write to.</param>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="data"/> is <see langword="null" />.</exception>
        public override void Write(CodabixSettingsData data)
        {
            base.Write(data);

            // These four keys are always written, even when they equal the defaults.
            data.SetValue(nameof(Address), address);
            data.SetValue(nameof(ChannelType), channelType);
            data.SetValue(nameof(DeviceType), deviceType);
            data.SetValue(nameof(DateTimeInterpretation), dateTimeInterpretation);

            // An absent key means the default, so rack 0 and slot 2 are stored as absent. If the
            // constructor defaults change, these comparisons must change with them or old files
            // will load different values.
            if (rack == 0) { data.ClearValue(nameof(Rack)); } else { data.SetValue(nameof(Rack), rack); }
            if (slot == 2) { data.ClearValue(nameof(Slot)); } else { data.SetValue(nameof(Slot), slot); }
            // False is stored as absent; Read turns a missing key into false only on a fresh
            // instance.
            if (!solveSiemensPduBug) { data.ClearValue(nameof(SolveSiemensPduBug)); } else { data.SetValue(nameof(SolveSiemensPduBug), solveSiemensPduBug); }
            if (!isSimulation) { data.ClearValue(nameof(IsSimulation)); } else { data.SetValue(nameof(IsSimulation), isSimulation); }
        }
    }
}
