/*
 * Pairs an optional XDocument with an XmlNamespaceManager for queries. The constructor is private,
 * so instances are created only inside this class. A static XName names the "Model" element in the
 * ModelDesign namespace.
 */
#nullable enable

using System.Xml;
using System.Xml.Linq;
using Opc.UaFx;

internal sealed class XmlDocumentContext
{
    private readonly XDocument? Document;

    private readonly XmlNamespaceManager Ns;

    private XmlDocumentContext(XDocument document, XmlNamespaceManager ns)
    {
        this.Document = document;
        this.Ns = ns;
    }

    private static readonly XName OPCMODELD_NAME = XName.Get("Model", "http://opcfoundation.org/UA/ModelDesign/2009/12/07");
}
