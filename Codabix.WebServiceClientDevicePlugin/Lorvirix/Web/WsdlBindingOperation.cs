/*
 * Parses one operation element of a WSDL binding into its qualified name and its SOAP operation
 * children. SOAP 1.1 children are added before SOAP 1.2 children, and an element with neither gets
 * an empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlBindingOperation
   {
      private readonly XName name;
      private readonly ReadOnlyCollection<WsdlSoapOperation> soapOperation;

      internal WsdlBindingOperation(WsdlDocument document, XElement bindingOperationXElement)
      {
         // Unlike WsdlBinding, a missing name attribute is allowed here and leaves Name null.
         XAttribute nameXAttribute = bindingOperationXElement.Attribute(StringTable.Get(1529659898));
         if (nameXAttribute == null)
         {
            this.name = null;
         }
         else
         {
            this.name = document.ResolveQualifiedName(nameXAttribute.Value);
         }

         IEnumerable<XElement> soapOperationXElement = bindingOperationXElement.Elements(SoapElementNames.Soap11OperationElement);
         IEnumerable<XElement> operationXElement = bindingOperationXElement.Elements(SoapElementNames.Soap12OperationElement);

         // Order is fixed: every SOAP 1.1 operation element comes first, then every SOAP 1.2
         // element, each in document order.
         List<WsdlSoapOperation> soapOperationList = new List<WsdlSoapOperation>();
         if (soapOperationXElement != null)
         {
            foreach (var element in soapOperationXElement)
            {
               soapOperationList.Add(new WsdlSoapOperation(element));
            }
         }
         if (operationXElement != null)
         {
            foreach (var element in operationXElement)
            {
               soapOperationList.Add(new WsdlSoapOperation(element));
            }
         }

         // Wrapped read-only so callers cannot change the parsed list.
         this.soapOperation = new ReadOnlyCollection<WsdlSoapOperation>(soapOperationList);
      }

      public XName Name => this.name;

      public ReadOnlyCollection<WsdlSoapOperation> SoapOperation => this.soapOperation;
   }
}
