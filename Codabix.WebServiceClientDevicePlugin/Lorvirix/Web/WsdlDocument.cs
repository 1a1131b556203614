/*
 * Wraps a parsed WSDL XML document and, in the constructor, turns selected direct children of the
 * root into WsdlTypes, WsdlMessage, WsdlPortType, WsdlBinding and WsdlService objects, each given
 * a back reference to this document. The lists are filled once and only read afterwards: the
 * accessors return read-only views or lazily flatten the types into schema elements and complex
 * types. Name lookups return the first match in document order or null. ResolveQualifiedName turns
 * prefixed names into XNames using the root's namespace declarations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlDocument
    {
        /// <summary>
        /// SchemaNamespace is also used by WsdlComplexType to find xs:element declarations.
        /// </summary>
        public static readonly XNamespace Namespace = "http://schemas.xmlsoap.org/wsdl/";

        public static readonly XNamespace SchemaNamespace = "http://www.w3.org/2001/XMLSchema";

        public static readonly XNamespace SoapNamespace = "http://schemas.xmlsoap.org/wsdl/soap/";

        public static readonly XNamespace Soap12Namespace = "http://schemas.xmlsoap.org/wsdl/soap12/";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XDocument document;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<WsdlTypes> types;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<WsdlMessage> messages;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<WsdlPortType> portTypes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<WsdlBinding> bindings;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<WsdlService> services;

        /// <summary>
        /// The root's default xmlns, or XNamespace.None if none is declared; ResolveQualifiedName
        /// falls back to it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XNamespace defaultNamespace;

        public XNamespace DefaultNamespace => defaultNamespace;

        /// <summary>
        /// A null document or a document without a root throws NullReferenceException here. The
        /// lists are filled in this order, so while a later child object is being built, the
        /// earlier lists are already complete and the later ones are still empty.
        /// </summary>
        public WsdlDocument(XDocument document)
        {
            this.document = document;
            defaultNamespace = document.Root.GetDefaultNamespace();
            types = new List<WsdlTypes>();
            messages = new List<WsdlMessage>();
            portTypes = new List<WsdlPortType>();
            bindings = new List<WsdlBinding>();
            services = new List<WsdlService>();
            XElement root = document.Root;
            foreach (XElement item in root.Elements(WsdlElementNames.TypesElementName))
            {
                types.Add(new WsdlTypes(this, item));
            }
            foreach (XElement message in root.Elements(WsdlElementNames.MessageName))
            {
                messages.Add(new WsdlMessage(this, message));
            }
            foreach (XElement portType in root.Elements(WsdlElementNames.PortTypeName))
            {
                portTypes.Add(new WsdlPortType(this, portType));
            }
            foreach (XElement binding in root.Elements(WsdlElementNames.BindingName))
            {
                bindings.Add(new WsdlBinding(this, binding));
            }
            foreach (XElement service in root.Elements(WsdlElementNames.ServiceName))
            {
                services.Add(new WsdlService(this, service));
            }
        }

        /// <summary>
        /// The uri goes straight to XDocument.Load, so a file path or URL both work, and load or
        /// parse errors propagate as exceptions.
        /// </summary>
        public static WsdlDocument Load(string uri)
        {
            XDocument xDocument = XDocument.Load(uri);
            if (xDocument == null)
            {
                throw new ArgumentException("Invalid WSDL document.");
            }
            return new WsdlDocument(xDocument);
        }

        public static WsdlDocument Parse(string text)
        {
            return new WsdlDocument(XDocument.Parse(text));
        }

        public IEnumerable<WsdlTypes> Types()
        {
            return types.AsReadOnly();
        }

        /// <summary>
        /// Lazy iterator: each WsdlTypes is yielded at most once if any of its schemas has the
        /// target namespace, compared case-insensitively. The break stops a second matching schema
        /// from yielding the same WsdlTypes again.
        /// </summary>
        public IEnumerable<WsdlTypes> Types(string targetNamespace)
        {
            foreach (WsdlTypes type in types)
            {
                foreach (WsdlTypesSchema schema in type.Schemes)
                {
                    if (schema.TargetNamespace.Equals(targetNamespace, StringComparison.OrdinalIgnoreCase))
                    {
                        yield return type;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Lazily flattens elements across every WsdlTypes and schema in document order, and the
        /// work is redone on each enumeration.
        /// </summary>
        public IEnumerable<WsdlElement> Elements()
        {
            foreach (WsdlTypes type in types)
            {
                foreach (WsdlTypesSchema schema in type.Schemes)
                {
                    foreach (WsdlElement element in schema.Elements)
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// The argument's namespace is dropped. The local name becomes an XName with no namespace
        /// before it is compared with each element's Name, and the first match wins.
        /// </summary>
        public WsdlElement Element(XName name)
        {
            string localName = name.LocalName;
            foreach (WsdlElement element in Elements())
            {
                if ((XName)localName == element.Name)
                {
                    return element;
                }
            }
            return null;
        }

        public IEnumerable<WsdlComplexType> ComplexTypes()
        {
            foreach (WsdlTypes type in types)
            {
                foreach (WsdlTypesSchema schema in type.Schemes)
                {
                    foreach (WsdlComplexType complexType in schema.ComplexTypes)
                    {
                        yield return complexType;
                    }
                }
            }
        }

        /// <summary>
        /// Matches on the local name only, with an ordinal string comparison, so "{urn:a}Point" and
        /// "{urn:b}Point" both find the first complex type named "Point".
        /// </summary>
        public WsdlComplexType ComplexType(XName name)
        {
            string localName = name.LocalName;
            foreach (WsdlComplexType complexType in ComplexTypes())
            {
                if (localName == complexType.Name)
                {
                    return complexType;
                }
            }
            return null;
        }

        public IEnumerable<WsdlMessage> Messages()
        {
            return messages.AsReadOnly();
        }

        /// <summary>
        /// Accepts an exact XName match or the same local name in any namespace. For example,
        /// {urn:x}GetDataRequest finds a message named {urn:y}GetDataRequest if no earlier message
        /// matches.
        /// </summary>
        public WsdlMessage Message(XName name)
        {
            string localName = name.LocalName;
            foreach (WsdlMessage message in messages)
            {
                XName messageName = message.Name;
                if (messageName == name || messageName.LocalName.Equals(localName, StringComparison.Ordinal))
                {
                    return message;
                }
            }
            return null;
        }

        public IEnumerable<WsdlPortType> PortTypes()
        {
            return portTypes.AsReadOnly();
        }

        /// <summary>
        /// Same rule as Message: exact name or same local name, with the first match in document
        /// order winning.
        /// </summary>
        public WsdlPortType PortType(XName name)
        {
            string localName = name.LocalName;
            foreach (WsdlPortType portType in portTypes)
            {
                XName portTypeName = portType.Name;
                if (portTypeName == name || portTypeName.LocalName.Equals(localName, StringComparison.Ordinal))
                {
                    return portType;
                }
            }
            return null;
        }

        public IEnumerable<WsdlBinding> Bindings()
        {
            return bindings.AsReadOnly();
        }

        /// <summary>
        /// Same rule as Message, so a binding whose name differs from the argument only by
        /// namespace is still returned.
        /// </summary>
        public WsdlBinding Binding(XName name)
        {
            string localName = name.LocalName;
            foreach (WsdlBinding binding in bindings)
            {
                XName bindingName = binding.Name;
                if (bindingName == name || bindingName.LocalName.Equals(localName, StringComparison.Ordinal))
                {
                    return binding;
                }
            }
            return null;
        }

        public IEnumerable<WsdlService> Services()
        {
            return services.AsReadOnly();
        }

        /// <summary>
        /// A plain ordinal, case-sensitive comparison against each service's name; no namespace is
        /// involved.
        /// </summary>
        public WsdlService Service(string name)
        {
            foreach (WsdlService service in services)
            {
                if (service.Name.Equals(name, StringComparison.Ordinal))
                {
                    return service;
                }
            }
            return null;
        }

        /// <summary>
        /// With a root declaring xmlns:tns="urn:x", the value "tns:Foo" gives {urn:x}Foo. An
        /// undeclared prefix falls back to the default namespace, and so does a name without a
        /// colon. Only the first colon splits the value, so "a:b:c" gives local name "b:c".
        /// </summary>
        internal XName ResolveQualifiedName(string name)
        {
            XNamespace defaultNamespace = this.defaultNamespace;
            int colon = name.IndexOf(':');
            if (colon != -1)
            {
                string prefix = name.Substring(0, colon);
                defaultNamespace = LookupNamespacePrefix(prefix) ?? defaultNamespace;
                name = name.Substring(colon + 1);
            }
            return defaultNamespace.GetName(name);
        }

        internal XNamespace LookupNamespacePrefix(string prefix)
        {
            // Only declarations on the root are consulted, so a prefix declared on an inner
            // element is not found, and GetNamespaceOfPrefix returns null for it.
            return document.Root.GetNamespaceOfPrefix(prefix);
        }
    }
}
