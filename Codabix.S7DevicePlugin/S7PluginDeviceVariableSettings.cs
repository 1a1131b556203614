using Codabix.Configuration;
using IPS7Lnk.Advanced;
using System;
using System.Diagnostics;
using System.Text;
using Lorvirix;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// A settings object which contains persistent settings for a plugin device variable.
    /// </summary>
    public class S7PluginDeviceVariableSettings : CodabixSettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PlcAddress address;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string description;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid? identifier;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int? length;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private S7DeviceVariableType type;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private S7PluginDeviceVariableSettingsCollection variables;

        /// <summary>
        /// Initializes a new instance of the <see cref="S7PluginDeviceVariableSettings"/> class.
        /// </summary>
        public S7PluginDeviceVariableSettings()
        {
            // Starts with no address; type Object variables keep it that way, because their
            // address is never set.
            address = PlcAddress.None;
            type = S7DeviceVariableType.Byte;
            // The collection exists from construction, so Read and Copy can use it without null
            // checks.
            variables = new S7PluginDeviceVariableSettingsCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="S7PluginDeviceVariableSettings"/> class.
        /// </summary>
        /// <param name="data">A <see cref="CodabixSettingsData"/> object which is used to initialize this new one.</param>
        public S7PluginDeviceVariableSettings(CodabixSettingsData data) : this()
        {
            Guard.DenyNull(data, nameof(data));

            Read(data);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="S7PluginDeviceVariableSettings"/> class.
        /// </summary>
        /// <param name="name">The name of the plugin device variable.</param>
        /// <param name="type">The type of the plugin device variable.</param>
        /// <param name="address">The textual address of the plugin device variable.</param>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="name"/> or <paramref name="address"/> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">Thrown, if <paramref name="address"/> is empty.</exception>
        public S7PluginDeviceVariableSettings(string name, S7DeviceVariableType type, string address) : this()
        {
            // Both null and empty names are rejected here, while the Name setter rejects only
            // null.
            Guard.DenyNullOrEmpty(name, nameof(name));

            this.name = name;
            this.type = type;

            // Object entries are groups without an address, so address may be null or empty for
            // them.
            if (this.type != S7DeviceVariableType.Object)
            {
                Guard.DenyNullOrEmpty(address, nameof(address));

                // Relies on PlcAddress's implicit conversion from string.
                this.address = address;
            }
        }

        /// <summary>
        /// Gets or sets the address of the plugin device variable.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="value"/> is <see langword="null" />.</exception>
        public PlcAddress Address
        {
            get { return address; }
            // Rejects only null; PlcAddress.None is accepted.
            set { Guard.DenyNull(value, nameof(value)); address = value; }
        }

        /// <summary>
        /// Gets or sets the description of the plugin device variable.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Gets or sets the unique identifier of the plugin device variable.
        /// </summary>
        public Guid? Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }

        /// <summary>
        /// Gets or sets the length of the plugin device variable.
        /// </summary>
        public int? Length
        {
            get { return length; }
            set { length = value; }
        }

        /// <summary>
        /// Gets or sets the name of the plugin device variable.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="value"/> is <see langword="null" />.</exception>
        public string Name
        {
            get { return name; }
            set { Guard.DenyNull(value, nameof(value)); name = value; }
        }

        /// <summary>
        /// Gets or sets the type of the plugin device variable.
        /// </summary>
        public S7DeviceVariableType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Gets a collection of child plugin device variable settings.
        /// </summary>
        public S7PluginDeviceVariableSettingsCollection Variables
        {
            get { return variables; }
        }

        /// <summary>
        /// Replaces '*' and '/' with '_' and keeps the length, for example "a/b*c" becomes "a_b_c".
        /// name must not be null.
        /// </summary>
        private static string GetSafeName(string name)
        {
            StringBuilder sb = new StringBuilder(name.Length);

            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];

                if (c == '*' || c == '/') { sb.Append('_'); }
                else { sb.Append(c); }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Copies this object.
        /// </summary>
        /// <returns>The copied <see cref="S7PluginDeviceVariableSettings"/> object.</returns>
        public S7PluginDeviceVariableSettings Copy()
        {
            return Copy(name);
        }

        /// <summary>
        /// Copies this object.
        /// </summary>
        /// <param name="name">The name for the copied <see cref="S7PluginDeviceVariableSettings"/> object.</param>
        /// <returns>The copied <see cref="S7PluginDeviceVariableSettings"/> object.</returns>
        public S7PluginDeviceVariableSettings Copy(string name)
        {
            // Fields are assigned directly, so the name passed in is not checked and may be null.
            S7PluginDeviceVariableSettings result = new S7PluginDeviceVariableSettings();

            result.name = name;
            result.address = address;
            result.description = description;
            result.length = length;
            result.type = type;
            // Children are copied one by one, so the copy and the original never share child
            // settings.
            result.variables = variables.Copy();

            return result;
        }

        /// <summary>
        /// Reads this object from the specified <see cref="CodabixSettingsData"/> object.
        /// </summary>
        /// <param name="data">The <see cref="CodabixSettingsData" /> object to read from.</param>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="data"/> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">Thrown, if <paramref name="data"/> contains invalid values.</exception>
        public override void Read(CodabixSettingsData data)
        {
            base.Read(data);

            Identifier = data.GetValue(nameof(Identifier), identifier);
            // A stored name is sanitized; a name set through the property or constructor is not.
            Name = GetSafeName(data.GetValue(nameof(Name), name));
            Description = data.GetValue(nameof(Description), description);
            // Type must be read before the Object check below, because it decides whether Address
            // and Length are read at all.
            Type = data.GetValue(nameof(Type), type);

            if (type != S7DeviceVariableType.Object)
            {
                // The fallback is the current address as text, so a missing key keeps the current
                // address.
                string address = data.GetValue(nameof(Address), this.address.ToString());

                // Rethrows as ArgumentException that names the key and the offending text, keeping
                // the original as inner exception.
                try { Address = address; }
                catch (Exception ex) when (ExceptionExtensions.CanCatch(ex)) { throw new ArgumentException("Attribute " + nameof(Address) + " is invalid with value=\"" + address + "\". " + ex.Message, ex); }

                // For Object entries Length is not read and keeps its current value.
                Length = data.GetValue(nameof(Length), length);
            }

            // Cleared first so that reading twice does not duplicate children.
            variables.Clear();

            // Two layouts are accepted. Without a "Variables" section, the direct "Variable"
            // sections become the children. With one, its "Variable" sections go under a generated
            // Object group named "Variables".
            CodabixSettingsData section = data.GetSection("Variables");
            if (section == null)
            {
                foreach (CodabixSettingsData child in data.GetSections())
                {
                    // A section without a name is treated as a "Variable" section.
                    if ((child.Name ?? "Variable") == "Variable") { variables.Add(new S7PluginDeviceVariableSettings(child)); }
                }
            }
            else
            {
                // A null address is allowed here only because the type is Object and the address
                // guard is skipped.
                S7PluginDeviceVariableSettings group = new S7PluginDeviceVariableSettings("Variables", S7DeviceVariableType.Object, null);
                variables.Add(group);

                foreach (CodabixSettingsData child in section.GetSections())
                {
                    if ((child.Name ?? "Variable") == "Variable") { group.variables.Add(new S7PluginDeviceVariableSettings(child)); }
                }
            }
        }

        /// <summary>
        /// Writes this object to the specified <see cref="CodabixSettingsData"/> object.
        /// </summary>
        /// <param name="data">The <see cref="CodabixSettingsData" /> object to write to.</param>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="data"/> is <see langword="null" />.</exception>
        public override void Write(CodabixSettingsData data)
        {
            base.Write(data);

            data.SetValue(nameof(Name), name);
            if (String.IsNullOrEmpty(description)) { data.ClearValue(nameof(Description)); } else { data.SetValue(nameof(Description), description); }
            data.SetValue(nameof(Type), type);


            // Object entries carry no address or length, so stale keys from an earlier type are
            // removed.
            if (type == S7DeviceVariableType.Object)
            {
                data.ClearValue(nameof(Address));
                data.ClearValue(nameof(Length));
            }
            else
            {
                data.SetValue(nameof(Address), address);
                if (length == null) { data.ClearValue(nameof(Length)); } else { data.SetValue(nameof(Length), length.Value); }

            }

            // The identifier is written only when set; a null identifier is stored as absent.
            if (identifier == null) { data.ClearValue(nameof(Identifier)); } else { data.SetValue(nameof(Identifier), identifier.Value); }


            // The "Variables" wrapper is always removed and children are written as direct
            // "Variable" sections. A group that Read built from that wrapper therefore comes back
            // as a "Variable" section of type Object named "Variables".
            data.ClearSection("Variables");
            if (variables.Count > 0)
            {
                foreach (S7PluginDeviceVariableSettings variable in variables)
                {
                    variable.Write(data.GetSection("Variable", CodabixSettingsSectionRetrievalOptions.Create));
                }
            }
        }
    }

    /// <summary>
    /// A collection of <see cref="S7PluginDeviceVariableSettings"/> objects.
    /// </summary>
    public class S7PluginDeviceVariableSettingsCollection : System.Collections.ObjectModel.Collection<S7PluginDeviceVariableSettings>
    {
        /// <summary>
        /// Copies this object.
        /// </summary>
        /// <returns>The copied <see cref="S7PluginDeviceVariableSettingsCollection"/> object.</returns>
        public S7PluginDeviceVariableSettingsCollection Copy()
        {
            // Deep copy: every item is copied with its own Copy, which also copies its children.
            S7PluginDeviceVariableSettingsCollection result = new S7PluginDeviceVariableSettingsCollection();

            System.Collections.Generic.IList<S7PluginDeviceVariableSettings> items = this.Items;
            for (Int32 index = 0, count = items.Count; index < count; index++)
            {
                result.Add(items[index].Copy());
            }

            return result;
        }
    }
}
