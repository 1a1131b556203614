/*
 * Holds a node's value and its status as plain string attributes, written inside a Node element.
 */
namespace Codabix.Extension.XmlPlugin.Serialization;
using System.Xml.Serialization;

public class NodeValue
{
    /// <summary>
    /// Stored as text, so ValueType beside it is needed to read it back.
    /// </summary>
    [XmlAttribute] public string Value { get; set; } = default!;
    [XmlAttribute] public string ValueType { get; set; } = default!;
    [XmlAttribute] public string StatusCode { get; set; } = default!;
    [XmlAttribute] public string StatusText { get; set; } = default!;
    [XmlAttribute] public string Timestamp { get; set; } = default!;
    [XmlAttribute] public string IsDecrypted { get; set; } = default!;
}
