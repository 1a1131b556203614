/*
 * Describes one node of a Codabix node tree for XML serialization with XmlSerializer: each setting
 * is a string attribute, and child nodes nest recursively as repeated Node elements.
 */
namespace Codabix.Extension.XmlPlugin.Serialization;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Attribute values stay as raw strings, so nothing is parsed here, whatever type the setting has.
/// </summary>
public class Node
{
    /// <summary>
    /// Each property starts as null. XmlSerializer writes no attribute for a null value, and a
    /// property whose attribute is missing from the input stays null.
    /// </summary>
    [XmlAttribute] public string Name { get; set; } = default!;
    [XmlAttribute] public string DisplayName { get; set; } = default!;
    [XmlAttribute] public string Description { get; set; } = default!;
    [XmlAttribute] public string Location { get; set; } = default!;
    [XmlAttribute] public string HistoryInterval { get; set; } = default!;
    [XmlAttribute] public string HistoryOptions { get; set; } = default!;
    [XmlAttribute] public string HistoryResolution { get; set; } = default!;
    [XmlAttribute] public string IsReadOnly { get; set; } = default!;
    [XmlAttribute] public string MaxHistoryValues { get; set; } = default!;
    [XmlAttribute] public string MaxHistoryAge { get; set; } = default!;
    [XmlAttribute] public string MinValue { get; set; } = default!;
    [XmlAttribute] public string MaxValue { get; set; } = default!;
    [XmlAttribute] public string Hysteresis { get; set; } = default!;
    [XmlAttribute] public string ScalingFactor { get; set; } = default!;
    [XmlAttribute] public string ScalingOffset { get; set; } = default!;
    [XmlAttribute] public string Unit { get; set; } = default!;
    [XmlAttribute] public string Format { get; set; } = default!;
    [XmlAttribute] public string Precision { get; set; } = default!;
    [XmlAttribute] public string Path { get; set; } = default!;
    [XmlAttribute] public string PathType { get; set; } = default!;
    [XmlAttribute] public string NodeType { get; set; } = default!;
    [XmlAttribute] public string ValueType { get; set; } = default!;
    [XmlAttribute] public string VirtualLinkPath { get; set; } = default!;

    /// <summary>
    /// Children are written as sibling Node elements directly inside this node, with no wrapping
    /// list element, so the tree can nest to any depth.
    /// </summary>
    [XmlElement("Node")] public List<Node> Children { get; set; } = default!;
    /// <summary>
    /// Without an XmlElement attribute, the value is written as a child element named Value.
    /// </summary>
    public NodeValue Value { get; set; } = default!;
}
