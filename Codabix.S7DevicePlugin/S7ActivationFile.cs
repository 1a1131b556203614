using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Codabix.Configuration;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// The activation file of an S7 project (S7Project.s7ctl in an uploaded zip archive): the project's devices, each a
    /// <c>Device</c> element with its <c>Name</c> holding the device's channel settings as an S7 settings file (.s7l) holds them.
    /// </summary>
    internal sealed class S7ActivationFile
    {
        private readonly XDocument document;

        private S7ActivationFile(XDocument document)
        {
            this.document = document;
        }

        public static S7ActivationFile LoadFile(ZipArchiveEntry entry)
        {
            using var stream = entry.Open();
            return new S7ActivationFile(XDocument.Load(stream));
        }

        public IReadOnlyList<(string, S7PluginXSettings)> BuildXDeviceSettings()
        {
            return this.document.Root!.Elements("Device")
                .Select(device => ((string?)device.Attribute("Name") ?? string.Empty,
                    S7PluginXSettings.Load(new CodabixSettingsXDocumentData(new XDocument(device.Elements().First())))))
                .ToList();
        }
    }
}
