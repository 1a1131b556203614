using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Codabix.EntityModel.Schema
{
    /// <summary>
    /// Navigates the XML Schema (XSD) elements that <see cref="CodabixEntityObjectXSchema"/> builds its members from.
    /// </summary>
    internal static class CodabixEntityXSchemaElementExtensions
    {
        private static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";

        /// <summary>Whether the element belongs to the XML Schema namespace.</summary>
        public static bool IsSchemaElement(this XElement element) => element.Name.Namespace == Xsd;

        /// <summary>Whether the element is an <c>xs:element</c> declaration.</summary>
        public static bool IsObjectElement(this XElement element) => element.Name == Xsd + "element";

        /// <summary>Whether the element is an <c>xs:element</c> declaration of a simple type.</summary>
        public static bool IsValueElement(this XElement element) => element.IsObjectElement() && element.GetGroupElement() != null;

        /// <summary>The first <c>xs:element</c> declared directly under the element (the root element of a schema).</summary>
        public static XElement? GetElementElement(this XElement element) => element.Elements(Xsd + "element").FirstOrDefault();

        /// <summary>The <c>xs:element</c> declarations of the content model of a complex type (or of an element with an inline one).</summary>
        public static IEnumerable<XElement> GetElementElements(this XElement element) =>
            GetCompositors(element).SelectMany(compositor => compositor.Elements(Xsd + "element"));

        /// <summary>The <c>xs:element</c> declarations of the model groups (<c>xs:group ref</c>) the content model refers to.</summary>
        public static IEnumerable<XElement> GetGroupElements(this XElement element) =>
            GetCompositors(element)
                .SelectMany(compositor => compositor.Elements(Xsd + "group"))
                .Select(group => FindGlobal(group, "group", (string?)group.Attribute("ref")) ?? group)
                .SelectMany(group => GetCompositors(group))
                .SelectMany(compositor => compositor.Elements(Xsd + "element"));

        /// <summary>The complex type of an element: the element itself, its inline <c>xs:complexType</c> or the global one its <c>type</c> names.</summary>
        public static XElement? GetComplexElement(this XElement element)
        {
            if (element.Name == Xsd + "complexType")
            {
                return element;
            }

            return element.Element(Xsd + "complexType") ?? FindGlobal(element, "complexType", (string?)element.Attribute("type"));
        }

        /// <summary>The simple type of an element: its inline <c>xs:simpleType</c> or the global one its <c>type</c> names.</summary>
        public static XElement? GetGroupElement(this XElement element) =>
            element.Element(Xsd + "simpleType") ?? FindGlobal(element, "simpleType", (string?)element.Attribute("type"));

        /// <summary>The <c>xs:restriction</c> of a simple type (its <c>base</c> names the value type).</summary>
        public static XElement? GetKeyElement(this XElement element) => element.Element(Xsd + "restriction");

        private static IEnumerable<XElement> GetCompositors(XElement element)
        {
            var container = element.Name == Xsd + "element" ? element.GetComplexElement() : element;

            if (container == null)
            {
                return Enumerable.Empty<XElement>();
            }

            return container.Elements().Where(child => child.Name == Xsd + "sequence" || child.Name == Xsd + "all" || child.Name == Xsd + "choice");
        }

        private static XElement? FindGlobal(XElement element, string kind, string? qualifiedName)
        {
            if (string.IsNullOrEmpty(qualifiedName))
            {
                return null;
            }

            var localName = qualifiedName.Substring(qualifiedName.IndexOf(':') + 1);

            return element.Document?.Root?.Elements(Xsd + kind).FirstOrDefault(global => (string?)global.Attribute("name") == localName);
        }
    }
}
