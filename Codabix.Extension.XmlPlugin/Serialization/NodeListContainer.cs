/*
 * Root element that wraps a top-level list of serialized nodes in a fixed XML namespace.
 */
namespace Codabix.Extension.XmlPlugin.Serialization;
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot(ElementName = "Nodes", Namespace = "https://schemas.lorvirix.de/codabix/2018/nodes")]
public class NodeListContainer
{
    /// <summary>
    /// Each top-level node is a Node element directly under the root.
    /// </summary>
    [XmlElement("Node")] public List<Node> Nodes { get; set; } = default!;
}
