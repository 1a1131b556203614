/*
 * Collects the schema sections of a WSDL types element into read-only lists. WsdlTypes selects
 * matching child elements and builds a WsdlTypesSchema for each one. That schema records its
 * target namespace and wraps each direct element and complexType child into WsdlElement and
 * WsdlComplexType objects. All parsing happens in the constructors, so a malformed schema throws
 * from there.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlTypes
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReadOnlyCollection<WsdlTypesSchema> schemes;

        internal WsdlTypes(WsdlDocument document, XElement element)
        {
            var schemes = new List<WsdlTypesSchema>();

            foreach (var schema in GetSchemaElements(element))
            {
                schemes.Add(new WsdlTypesSchema(document, schema));
            }

            this.schemes = new ReadOnlyCollection<WsdlTypesSchema>(schemes);
        }

        public ReadOnlyCollection<WsdlTypesSchema> Schemes => this.schemes;

        private static IEnumerable<XElement> GetSchemaElements(XElement parentElement)
        {
            foreach (var child in parentElement.Elements())
            {
                // The expected namespace is chosen per child: the standard schema namespace, or,
                // for a child in another namespace, that child's default namespace.
                var schema = WsdlDocument.SchemaNamespace;

                if (child.Name.Namespace != schema)
                {
                    schema = child.GetDefaultNamespace();
                }

                // Only children whose full name equals the name built from StringTable.kd in that
                // namespace are yielded; the iterator is lazy, but the constructor consumes it at
                // once.
                if (child.Name == schema.GetName(StringTable.kd(1529663890)))
                {
                    yield return child;
                }
            }
        }
    }

    public class WsdlTypesSchema
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string targetNamespace;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReadOnlyCollection<WsdlElement> elements;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReadOnlyCollection<WsdlComplexType> complexTypes;

        internal WsdlTypesSchema(WsdlDocument document, XElement element)
        {
            var targetNamespace = element.Attribute("targetNamespace");

            // A schema without targetNamespace is rejected with ArgumentException, so
            // TargetNamespace is always set on a constructed instance.
            if (targetNamespace == null) 
            {
                throw new System.ArgumentException("The element does not contain any target namespace");
            }

            this.targetNamespace = targetNamespace.Value;

            // Element and complexType children are looked up in the schema element's own
            // namespace, and only direct children are taken, in document order.
            var schema = element.Name.Namespace;

            if (schema == null)
            {
                schema = WsdlDocument.SchemaNamespace;
            }
             
            var elements = new List<WsdlElement>();

            foreach (var subElement in element.Elements(schema.GetName("element")))
            {
                elements.Add(new WsdlElement(document, subElement));
            }

            this.elements = new ReadOnlyCollection<WsdlElement>(elements);

            var complexTypes = new List<WsdlComplexType>();
            
            foreach (var subElement in element.Elements(schema.GetName("complexType")))
            {
                
                complexTypes.Add(new WsdlComplexType(document, subElement));
            }

            this.complexTypes = new ReadOnlyCollection<WsdlComplexType>(complexTypes);
        }

        public string TargetNamespace => this.targetNamespace;

        public ReadOnlyCollection<WsdlElement> Elements => this.elements;

        public ReadOnlyCollection<WsdlComplexType> ComplexTypes => this.complexTypes;
    }
}
