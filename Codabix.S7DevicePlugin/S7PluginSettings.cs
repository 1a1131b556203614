using Codabix.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// A settings object which contains persistent settings to open, validate and close a S7 Plugin.
    /// </summary>
    public class S7PluginSettings : CodabixSettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly S7PluginDeviceChannelSettings channel;

        /// <summary>
        /// Initializes a new instance of the <see cref="S7PluginSettings"/> class.
        /// </summary>
        public S7PluginSettings()
        {
            // Created once and readonly; Read fills this instance instead of replacing it.
            channel = new S7PluginDeviceChannelSettings();
        }

        /// <summary>
        /// Gets the S7Plugin device channel settings.
        /// </summary>
        public S7PluginDeviceChannelSettings Channel
        {
            get { return channel; }
        }

        /// <summary>
        /// Reads this object from the specified <see cref="CodabixSettingsData"/> object.
        /// </summary>
        /// <param name="data">The <see cref="CodabixSettingsData" /> object to read from.</param>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="data"/> is <see langword="null" />.</exception>
        public override void Read(CodabixSettingsData data)
        {
            base.Read(data);

            CodabixSettingsData section = data.GetSection("Channel");
            // Without a "Channel" section the channel settings keep their current values, which
            // are the defaults on a fresh object.
            if (section != null) { channel.Read(section); }
        }

        /// <summary>
        /// Writes this object to the specified <see cref="CodabixSettingsData"/> object.
        /// </summary>
        /// <param name="data">The <see cref="CodabixSettingsData" /> object to write to.</param>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="data"/> is <see langword="null" />.</exception>
        public override void Write(CodabixSettingsData data)
        {
            base.Write(data);

            // Replace is used so that each Write rebuilds the channel section instead of adding a
            // second one.
            channel.Write(data.GetSection("Channel", CodabixSettingsSectionRetrievalOptions.Replace));
        }
    }

    /// <summary>
    /// A S7 Plugin settings object which is stored in an XML document.
    /// </summary>
    public class S7PluginXSettings : S7PluginSettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixSettingsXDocumentData data;

        /// <summary>
        /// Initializes a new instance of the <see cref="S7PluginXSettings"/> class.
        /// </summary>
        public S7PluginXSettings()
        {
            // A new document has only an empty "Data" root; settings appear in it only after Write
            // or Save.
            this.data = new CodabixSettingsXDocumentData(new XDocument(new XElement("Data")));
        }

        /// <summary>
        /// Wraps existing data without reading it; callers go through Load, which reads it once.
        /// </summary>
        private S7PluginXSettings(CodabixSettingsXDocumentData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Loads the <see cref="S7PluginXSettings"/> from the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>The loaded <see cref="S7PluginXSettings"/>.</returns>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="stream"/> is <see langword="null" />.</exception>
        public static S7PluginXSettings Load(Stream stream)
        {
            return Load(CodabixSettingsXDocumentData.Load(stream));
        }

        /// <summary>
        /// Loads the <see cref="S7PluginXSettings"/> from the specified <see cref="CodabixSettingsXDocumentData"/>.
        /// </summary>
        /// <param name="data">The <see cref="CodabixSettingsXDocumentData" />.</param>
        /// <returns>The loaded <see cref="S7PluginXSettings"/>.</returns>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="data"/> is <see langword="null" />.</exception>
        public static S7PluginXSettings Load(CodabixSettingsXDocumentData data)
        {
            S7PluginXSettings result = new S7PluginXSettings(data);
            // Reads from the same document the instance keeps, so a later Save writes back into
            // the loaded document.
            result.Read(result.data);

            return result;
        }

        /// <summary>
        /// Saves this object to the specified stream.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="stream"/> is <see langword="null" />.</exception>
        public void Save(Stream stream)
        {
            // Write must come before Save, or the stream gets the document as last loaded or
            // saved, not the current values.
            this.Write(this.data);
            this.data.Save(stream);
        }

        /// <summary>
        /// Saves this object to the specified text writer.
        /// </summary>
        /// <param name="writer">The text writer to write to.</param>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="writer"/> is <see langword="null" />.</exception>
        public void Save(TextWriter writer)
        {
            // Same order as the stream overload: refresh the document, then serialize it.
            this.Write(this.data);
            this.data.Save(writer);
        }
    }
}
