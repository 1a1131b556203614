using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lorvirix.Web;

namespace Codabix.WebServiceClientDevicePlugin
{
    internal sealed partial class WebServiceChannel
    {
        private static readonly Dictionary<string, CodabixTypeCode> SchemaTypeCodes = new Dictionary<string, CodabixTypeCode>
        {
            { "string", CodabixTypeCode.String }, { "boolean", CodabixTypeCode.Boolean }, { "byte", CodabixTypeCode.SByte },
            { "unsignedByte", CodabixTypeCode.Byte }, { "short", CodabixTypeCode.Int16 }, { "unsignedShort", CodabixTypeCode.UInt16 },
            { "int", CodabixTypeCode.Int32 }, { "unsignedInt", CodabixTypeCode.UInt32 }, { "long", CodabixTypeCode.Int64 },
            { "unsignedLong", CodabixTypeCode.UInt64 }, { "float", CodabixTypeCode.Single }, { "double", CodabixTypeCode.Double },
            { "decimal", CodabixTypeCode.Decimal }, { "dateTime", CodabixTypeCode.DateTime }, { "duration", CodabixTypeCode.TimeSpan },
            { "base64Binary", CodabixTypeCode.Blob },
        };

        /// <summary>
        /// The value type of a parameter element: an XML schema type, or a complex type of the WSDL with one element (an array
        /// of that element's type). Other types are taken as strings and noted in <paramref name="missingComplexTypeNames"/>.
        /// </summary>
        private static (CodabixTypeCode TypeCode, bool IsArray) GetValueType(XName elementType, List<XName> missingComplexTypeNames, ref WsdlDocument wsdl)
        {
            if (SchemaTypeCodes.TryGetValue(elementType.LocalName, out var typeCode) && (elementType.Namespace == WsdlDocument.SchemaNamespace || elementType.Namespace == XNamespace.None))
                return (typeCode, false);

            var complexType = wsdl.ComplexType(elementType);
            if (complexType?.Elements.Count == 1 && complexType.Elements[0].Type is { } itemType
                && SchemaTypeCodes.TryGetValue(itemType.LocalName, out typeCode))
                return (typeCode, true);

            missingComplexTypeNames.Add(elementType);
            return (CodabixTypeCode.String, false);
        }

        /// <summary>
        /// Deletes the children of <paramref name="parent"/> except the method nodes, which are handed back by name (in
        /// <paramref name="methodNodes"/>) so that browsing again keeps the nodes of the methods that still exist.
        /// </summary>
        private void DeleteChildNodes(ICodabixNode parent, ref List<(ICodabixNode Node, string Path)> methodNodes)
        {
            var nodeLock = Binding.Service.NodeService.CurrentNodeLock;
            foreach (var child in parent.Children.ToArray())
            {
                if (child.Type == CodabixNodeType.Method)
                    methodNodes.Add((child, child.Name));
                else
                    nodeLock.DeleteNode(child.Identifier);
            }
        }
    }
}
