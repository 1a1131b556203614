/*
 * Keeps settings in one XML document: values are attributes of the root element and sections are
 * its child elements. Loading from a file opens a read-only stream, parses it and wraps the
 * resulting XDocument, while the parameterless constructor starts from an empty root. Section
 * lookups find, create or clear child elements and hand each one to CodabixSettingsXElementData.
 * Values read back pass through ConvertValue, and values written turn Guids into uppercase
 * strings, with null removing the attribute. Save and ToString serialize the whole document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Lorvirix;

namespace Codabix.Configuration
{
    public class CodabixSettingsXDocumentData : CodabixSettingsData
    {
        #region Fields

        /// <summary>
        /// Every member works on document.Root directly, so a document passed in is expected to
        /// have a root element.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XDocument document;

        #endregion
        #region Constructors/Destructors

        /// <summary>
        /// Inits a new instance of the <see cref="CodabixSettingsXDocumentData" /> class.
        /// </summary>
        public CodabixSettingsXDocumentData()
            : base()
        {
            // A new instance starts with an empty "Settings" root, so values and sections have an
            // element to be added to.
            document = new XDocument(new XElement("Settings"));
        }
        /// <summary>
        /// Inits a new instance of the <see cref="CodabixSettingsXDocumentData" /> class.
        /// </summary>
        /// <param name="raw">The raw xdocument.</param>
        public CodabixSettingsXDocumentData(XDocument raw)
            : base()
        {
            Guard.DenyNull(raw, nameof(raw));
            // The reference is stored without copying, so edits made here are visible to whoever
            // else holds the same XDocument.
            this.document = raw;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the raw xdocument.
        /// </summary>
        public XDocument Raw
        {
            get
            {
                // Returns the instance this class edits, so changes made through Raw also show up
                // in later saves and lookups.
                return this.document;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Loads the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public static CodabixSettingsXDocumentData Load(Stream stream)
        {
            Guard.DenyNull(stream, nameof(stream));
            // The stream is parsed completely here and is not closed, so the caller keeps
            // ownership of it.
            return new CodabixSettingsXDocumentData(XDocument.Load(stream));
        }
        /// <summary>
        /// Loads the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static CodabixSettingsXDocumentData Load(string filePath)
        {
            Guard.DenyNullOrEmpty(filePath, nameof(filePath));
            // FileShare.Read lets other readers open the file at the same time; the document is
            // fully parsed before the using block disposes the stream.
            using (FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                return Load(fileStream);
        }

        public override void ClearSection(string sectionName)
        {
            Guard.DenyNullOrEmpty(sectionName, nameof(sectionName));
            // Element returns only the first child with this name, so further elements with the
            // same name stay in place.
            var node = this.document.Root.Element(sectionName);
            if (node != null)
                node.Remove();
        }
        public override void ClearSections()
        {
            // ToArray takes a snapshot first, because removing nodes while iterating the live
            // Elements() sequence would disturb the enumeration.
            foreach (var node in this.document.Root.Elements().ToArray())
                node.Remove();
        }
        public override void ClearValue(string propertyName)
        {
            Guard.DenyNullOrEmpty(propertyName, nameof(propertyName));
            // Only root attributes are touched, so a section element with the same name is never
            // removed here.
            var attribute = this.document.Root.Attribute(propertyName);
            if (attribute != null)
                attribute.Remove();
        }
        public override CodabixSettingsData? GetSection(string sectionName, CodabixSettingsSectionRetrievalOptions options = CodabixSettingsSectionRetrievalOptions.Default)
        {
            Guard.DenyNullOrEmpty(sectionName, nameof(sectionName));

            XElement? node;
            // CreateNew appends an element even when one with this name already exists, so later
            // lookups by name still find the older one first.
            if (options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateNew))
            {
                node = new XElement(sectionName);
                this.document.Root.Add(node);
            }
            else
            {
                node = this.document.Root.Element(sectionName);
                if ((node == null) && options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateIfMissing))
                {
                    node = new XElement(sectionName);
                    this.document.Root.Add(node);
                }
            }
            if (node == null)
                return null;
            // This check also runs on an element that was just created; RemoveAll drops both the
            // attributes and the child elements.
            if (options.IsSet(CodabixSettingsSectionRetrievalOptions.ClearIfExist))
                node.RemoveAll();
            return new CodabixSettingsXElementData(node);
        }
        public override IEnumerable<CodabixSettingsData> GetSections()
        {
            // The sequence is lazy: elements are read only as the caller iterates, so children
            // added or removed in the meantime change what is yielded.
            foreach (var section in this.document.Root.Elements())
                yield return new CodabixSettingsXElementData(section);
        }
        /// <summary>
        /// Gets the sections.
        /// </summary>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="options">The options.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">sectionName</exception>
        public override IEnumerable<CodabixSettingsData> GetSections(string sectionName, CodabixSettingsSectionRetrievalOptions options = CodabixSettingsSectionRetrievalOptions.Default)
        {
            // Because this method is an iterator, the guard and any section creation run only once
            // enumeration begins, not at the call itself.
            Guard.DenyNullOrEmpty(sectionName, nameof(sectionName));
            XElement? node;
            if (options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateNew))
            {
                node = new XElement(sectionName);
                this.document.Root.Add(node);
            }
            else
            {
                node = this.document.Root.Element(sectionName);
                if ((node == null) && options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateIfMissing))
                {
                    node = new XElement(sectionName);
                    this.document.Root.Add(node);
                }
            }
            if (node == null)
                yield break;
            if (options.IsSet(CodabixSettingsSectionRetrievalOptions.ClearIfExist))
                node.RemoveAll();
            // Yields the children of the named section rather than the sections with that name;
            // for example, a section with three child elements yields three items.
            foreach (var section in node.Elements())
                yield return new CodabixSettingsXElementData(section);
        }
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">propertyName</exception>
        [return: MaybeNull]
        public override T GetValue<T>(string propertyName, [AllowNull] T defaultValue = default)
        {
            Guard.DenyNullOrEmpty(propertyName, nameof(propertyName));
            var attribute = this.document.Root.Attribute(propertyName);
            // A missing attribute returns defaultValue without conversion, while an existing
            // attribute, even an empty one, goes through ConvertValue.
            if (attribute == null)
                return defaultValue;
            return ConvertValue(propertyName, attribute.Value, defaultValue);
        }
        /// <summary>
        /// Saves the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <exception cref="System.ArgumentNullException">stream</exception>
        public override void Save(Stream stream)
        {
            Guard.DenyNull(stream, nameof(stream));
            this.document.Save(stream);
        }
        public override void Save(TextWriter writer)
        {
            Guard.DenyNull(writer, nameof(writer));
            this.document.Save(writer);
        }
        public override void SetValue<T>(string propertyName, T value)
        {
            Guard.DenyNullOrEmpty(propertyName, nameof(propertyName));
            XAttribute? attribute = this.document.Root.Attribute(propertyName);

            object? rawValue = value;
            // The check is made on T and not on the runtime value, so a Guid passed as object
            // skips this branch and keeps XAttribute's own formatting.
            if (typeof(T) == typeof(Guid))
            {
                var temp = (Guid)rawValue;
                // Format "D" gives 32 hex digits in five hyphen-separated groups with no braces,
                // and ToUpper makes the letters uppercase.
                rawValue = temp.ToString("D").ToUpper();
            }
            else if (typeof(T) == typeof(Guid?))
            {
                var temp = (Guid?)rawValue;
                // A Guid? without a value becomes null, so it is handled like any other null
                // value.
                if (temp.HasValue == false)
                    rawValue = null;
                else
                    rawValue = temp.Value.ToString("D").ToUpper();
            }

            // Null never creates an attribute: a missing attribute stays missing, and an existing
            // one is removed in the else branch.
            if (attribute == null)
            {
                if (rawValue != null)
                    this.document.Root.Add(new XAttribute(propertyName, rawValue));
            }
            else
            {
                if (rawValue == null)
                    attribute.Remove();
                else
                    attribute.SetValue(rawValue);
            }
        }
        /// <inheritdoc cref="Object.ToString()" />
        public override string ToString()
        {
            // XDocument.ToString gives the indented XML text without the XML declaration.
            return this.document.ToString();
        }

        #endregion

    }
}
