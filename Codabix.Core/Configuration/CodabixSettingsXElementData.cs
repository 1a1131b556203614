/*
 * Holds settings as an XML tree in which each instance wraps one XElement: attributes carry named
 * values and child elements carry nested sections. Section lookups wrap an existing or newly added
 * child element in a new instance over that same node. Edits made through a section therefore
 * change the parent's tree and appear when the root is saved. Values are written as attribute
 * text, with Guids normalized to uppercase "D" form. They are read back through ConvertValue with
 * a caller-supplied default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lorvirix;

namespace Codabix.Configuration
{
    public class CodabixSettingsXElementData : CodabixSettingsData
    {
        #region Fields

        /// <summary>
        /// The wrapped element that every read and write of this instance goes through; sections
        /// created from it share nodes of the same tree.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XElement element;

        #endregion
        #region Constructors/Destructors

        /// <summary>
        /// Inits a new instance of the <see cref="CodabixSettingsXElementData" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public CodabixSettingsXElementData(string name)
            : base()
        {
            // Creates a detached element with no attributes or children, suitable as a new root.
            this.element = new XElement(name);
        }
        /// <summary>
        /// Inits a new instance of the <see cref="CodabixSettingsXElementData" /> class.
        /// </summary>
        /// <param name="raw">The raw xelement.</param>
        public CodabixSettingsXElementData(XElement raw)
            : base()
        {
            Guard.DenyNull(raw, nameof(raw));
            // Keeps a reference to the caller's element rather than a copy, so changes made here
            // alter the caller's tree.
            this.element = raw;
        }

        #endregion
        #region Properties

        /// <inheritdoc cref="CodabixSettingsData.Name" />
        public override string Name
        {
            get
            {
                // LocalName drops any namespace, so an element named "{urn:x}app" reports "app".
                return this.element.Name.LocalName;
            }
        }
        /// <summary>
        /// Gets the raw xelement.
        /// </summary>
        public XElement Raw
        {
            get
            {
                return this.element;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Loads the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static CodabixSettingsXElementData Load(string filePath)
        {
            Guard.DenyNullOrEmpty(filePath, nameof(filePath));
            // XElement.Load reads the file's root element; file and parse errors propagate to the
            // caller.
            return new CodabixSettingsXElementData(XElement.Load(filePath));
        }

        public override void ClearSection(string sectionName)
        {
            Guard.DenyNullOrEmpty(sectionName, nameof(sectionName));
            var node = this.element.Element(sectionName);
            if (node != null)
                node.Remove();
        }
        public override void ClearSections()
        {
            // ToArray takes a snapshot first, because removing nodes while lazily enumerating
            // Elements() would make the loop skip siblings.
            foreach (var node in this.element.Elements().ToArray())
                node.Remove();
        }
        public override void ClearValue(string propertyName)
        {
            Guard.DenyNullOrEmpty(propertyName, nameof(propertyName));
            // Only the attribute is touched; a child section with the same name stays.
            var attribute = this.element.Attribute(propertyName);
            if (attribute != null)
                attribute.Remove();
        }
        public override CodabixSettingsData? GetSection(string sectionName, CodabixSettingsSectionRetrievalOptions options = CodabixSettingsSectionRetrievalOptions.Default)
        {
            Guard.DenyNullOrEmpty(sectionName, nameof(sectionName));

            XElement? node;
            // CreateNew always appends another element even when one with that name exists, so
            // duplicates can arise, and later plain lookups find only the first.
            if (options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateNew))
            {
                node = new XElement(sectionName);
                this.element.Add(node);
            }
            else
            {
                // Element returns the first child with this name, or null when there is none.
                node = this.element.Element(sectionName);
                if ((node == null) && options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateIfMissing))
                {
                    node = new XElement(sectionName);
                    this.element.Add(node);
                }
            }
            if (node == null)
                return null;
            // RemoveAll strips both the attributes and the children of the section; on a freshly
            // created node it has no effect.
            if (options.IsSet(CodabixSettingsSectionRetrievalOptions.ClearIfExist))
                node.RemoveAll();
            // The wrapper shares the node, so writes through the returned section reach this tree.
            return new CodabixSettingsXElementData(node);
        }
        public override IEnumerable<CodabixSettingsData> GetSections()
        {
            // Deferred iterator: each enumeration wraps the children present at that moment in
            // fresh instances.
            foreach (var section in this.element.Elements())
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
            // Because this is an iterator, creating and clearing happen only when enumeration
            // starts, not at the call.
            XElement? node;
            if (options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateNew))
            {
                // The name is checked only for CreateNew; elsewhere a null name is allowed and
                // selects this element itself.
                Guard.DenyNullOrEmpty(sectionName, nameof(sectionName));
                node = new XElement(sectionName);
                this.element.Add(node);
            }
            else
            {
                // For example, null lists this element's own children, while "Users" lists the
                // children of the first "Users" child.
                node = (sectionName == null) ? this.element : this.element.Element(sectionName);
                if ((node == null) && options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateIfMissing))
                {
                    node = new XElement(sectionName);
                    this.element.Add(node);
                }
            }
            if (node == null)
                yield break;
            if (options.IsSet(CodabixSettingsSectionRetrievalOptions.ClearIfExist))
                node.RemoveAll();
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
            var attribute = this.element.Attribute(propertyName);
            // A missing attribute returns the default without conversion; an attribute with empty
            // text is still passed to ConvertValue.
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
            this.element.Save(stream);
        }
        public override void Save(TextWriter writer)
        {
            Guard.DenyNull(writer, nameof(writer));
            this.element.Save(writer);
        }
        public override void SetValue<T>(string propertyName, T value)
        {
            Guard.DenyNullOrEmpty(propertyName, nameof(propertyName));
            XAttribute? attribute = this.element.Attribute(propertyName);

            // Boxed so the Guid cases below can be unboxed and replaced with their text form.
            object? rawValue = value;
            if (typeof(T) == typeof(Guid))
            {
                var temp = (Guid)rawValue;
                // Stored as the hyphenated 36-character form in upper case, so written Guids
                // always look the same.
                rawValue = temp.ToString("D").ToUpper();
            }
            else if (typeof(T) == typeof(Guid?))
            {
                var temp = (Guid?)rawValue;
                // A Guid? without a value becomes null, which removes the attribute below.
                if (temp.HasValue == false)
                    rawValue = null;
                else
                    rawValue = temp.Value.ToString("D").ToUpper();
            }

            // A null value never creates an attribute and removes an existing one; other values
            // are formatted by XAttribute itself.
            if (attribute == null)
            {
                if (rawValue != null)
                    this.element.Add(new XAttribute(propertyName, rawValue));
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
            // Returns the XML text of this element together with its whole subtree.
            return this.element.ToString();
        }

        #endregion

    }
}
