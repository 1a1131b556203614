/*
 * Holds the list of CSV sync jobs read from an XML settings document. Read clears the list, then
 * adds one CsvSyncJob for each CsvLine element under the root's CsvLines element. ToXElement
 * builds the same shape in reverse under a Settings root marked Version V4. CsvPlugin reads the
 * list through GetItems while applying a settings file.
 */
using System.Xml.Linq;
using Codabix.Configuration;
using Codabix.EntityModel;
using Lorvirix;

namespace Codabix.CsvExchangePlugin
{
    public class CsvPluginSettings : CodabixSettings
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly EntryList items;

        public CsvPluginSettings()
        {
            items = new EntryList();
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see the effect of later Read calls.
        /// </summary>
        internal EntryList GetItems() => items;

        public override void Apply(CodabixSettings settings)
        {
            throw new NotImplementedException();
        }

        public override CodabixSettings Clone()
        {
            throw new NotImplementedException();
        }

        public override void Read(CodabixSettingsData data)
        {
            items.Clear();

            Guard.DenyNull(data, nameof(data), false);

            // The data must be an XDocument-based settings object with a root element; a missing
            // CsvLines element leaves the list empty.
            XElement? clElement = ((CodabixSettingsXDocumentData)data).Raw.Root!.Element("CsvLines");
            if (clElement != null)
            {
                foreach (XElement clChildElement in clElement.Elements("CsvLine"))
                {
                    items.Add(CsvSyncJob.FromXElement(clChildElement));
                }
            }
        }

        public XElement ToXElement()
        {
            XElement clRoot = new XElement("CsvLines");

            foreach (CsvSyncJob clCsvLine in items)
            {
                clRoot.Add(clCsvLine.ToXElement());
            }

            return new XElement("Settings", new XAttribute("Version", "V4"), clRoot);
        }

        public override void Write(CodabixSettingsData data)
        {
            throw new NotSupportedException();
        }
    }
}
