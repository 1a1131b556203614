/*
 * Models a WSDL binding, either parsed from its XML element or created as a name-only placeholder.
 * Parsing reads the required name, an optional transport from the SOAP 1.1 or SOAP 1.2 binding
 * element, each operation child, and the required type name. A placeholder has no operations,
 * transport or type name, and HasDefinition is false. The port type is looked up lazily in the
 * owning document and cached on first access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlBinding
   {
      private readonly WsdlDocument document;
      private readonly XName typeXmlName;
      /// <summary>
      /// Cache for the Type property; it stays null until Type is first read.
      /// </summary>
      private WsdlPortType type;
      private readonly bool hasDefinition;
      private readonly XName name;
      private readonly ReadOnlyCollection<WsdlBindingOperation> operations;
      private readonly string transport;

      /// <summary>
      /// Placeholder for a binding that is referenced by name only; every parsed field stays null
      /// and HasDefinition stays false.
      /// </summary>
      internal WsdlBinding(WsdlDocument document, XName name)
      {
         this.name = name;
         this.document = document;

         this.typeXmlName = null;
         this.operations = null;
         this.transport = null;
         this.hasDefinition = false;
      }

      internal WsdlBinding(WsdlDocument document, XElement bindingXElement)
      {
         this.document = document;

         // A binding without a name attribute is rejected with an ArgumentException before any
         // other parsing.
         XAttribute nameXAttribute = bindingXElement.Attribute(StringTable.Get(1529659898));
         if (nameXAttribute == null)
         {
            throw new ArgumentException(StringTable.Get(1529662727));
         }

         this.name = document.ResolveQualifiedName(nameXAttribute.Value);

         // The SOAP 1.1 binding element is checked first. SOAP 1.2 is tried only if the 1.1
         // element or its attribute is absent, and if neither has the attribute, Transport is
         // null.
         XAttribute transportXAttribute = bindingXElement.Element(SoapElementNames.Soap11BindingElement)?.Attribute(StringTable.Get(1529662780));
         if (transportXAttribute == null)
         {
            transportXAttribute = bindingXElement.Element(SoapElementNames.Soap12BindingElement)?.Attribute(StringTable.Get(1529662780));
         }
         this.transport = transportXAttribute?.Value;

         List<WsdlBindingOperation> operations = new List<WsdlBindingOperation>();

         // Each operation child becomes a WsdlBindingOperation in document order; a binding with
         // no operations gets an empty collection.
         foreach (XElement operationXElement in bindingXElement.Elements(WsdlElementNames.OperationElementName))
         {
            operations.Add(new WsdlBindingOperation(this.document, operationXElement));
         }
         this.operations = new ReadOnlyCollection<WsdlBindingOperation>(operations);

         // The type attribute is required and is checked after the operations are parsed, so a
         // missing type throws after they were built.
         var typeXAttribute = bindingXElement.Attribute(StringTable.Get(1529662796));
         if (typeXAttribute == null)
         {
            throw new ArgumentException(StringTable.Get(1529662787));
         }

         this.typeXmlName = document.ResolveQualifiedName(typeXAttribute.Value);
         this.hasDefinition = true;
      }

      public bool HasDefinition => this.hasDefinition;

      public XName Name => this.name;

      public ReadOnlyCollection<WsdlBindingOperation> Operations => this.operations;

      public string Transport => this.transport;

      /// <summary>
      /// On first access, the local part of the stored type name is resolved again through the
      /// document and looked up as a port type. If no port type is found, a new WsdlPortType
      /// carrying the stored name is used, and the result is cached.
      /// </summary>
      public WsdlPortType Type => this.type ??= this.document.PortType(this.document.ResolveQualifiedName(this.typeXmlName.LocalName)) ?? new WsdlPortType(this.typeXmlName);

      /// <summary>
      /// Reading Type here triggers the lazy port-type lookup.
      /// </summary>
      public override string ToString() => $"{this.Name.LocalName} @ {this.Type}";
   }
}
