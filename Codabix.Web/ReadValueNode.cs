using Codabix.Core;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

public class ReadValueNode : ReadNode
{
    public ReadValueNode(ICodabixNode codabixNode) : base(codabixNode)
    {
        if(codabixNode.Type != CodabixNodeType.Value)
            throw new System.InvalidOperationException(
                $"Expected node to be a {nameof(CodabixNodeType.Value)} node but found a {codabixNode.Type} node");
    }

    public ReadValueNode(ICodabixNode codabixNode, IEnumerable<NodePropertyEnum> propertySelector) : base(codabixNode, propertySelector)
    {
        if (codabixNode.Type != CodabixNodeType.Value)
            throw new System.InvalidOperationException(
                $"Expected node to be a {nameof(CodabixNodeType.Value)} node but found a {codabixNode.Type} node");
    }

    /// <summary>
    /// The type of the value this node holds.
    /// </summary>
    public new CodabixType ValueType
    {
        get => base.ValueType;
        set => base.ValueType = value;
    }
    /// <summary>
    /// The location of the value linked to this node.
    /// </summary>
    [MaxLength(200)]
    public new string Location
    {
        get => base.Location;
        set => base.Location = value;
    }
    /// <summary>
    /// The minimum value for this value node.
    /// </summary>
    public new double? MinValue
    {
        get => base.MinValue;
        set => base.MinValue = value;
    }
    /// <summary>
    /// The maximum value for this value node.
    /// </summary>
    public new double? MaxValue
    {
        get => base.MaxValue;
        set => base.MaxValue = value;
    }
    /// <summary>
    /// The hysteresis value for this value node.
    /// </summary>
    public new double? Hysteresis
    {
        get => base.Hysteresis;
        set => base.Hysteresis = value;
    }
    /// <summary>
    /// The scaling factor for this value node.
    /// </summary>
    public new double? ScalingFactor
    {
        get => base.ScalingFactor;
        set => base.ScalingFactor = value;
    }
    /// <summary>
    /// The scaling offset for this value node.
    /// </summary>
    public new double? ScalingOffset
    {
        get => base.ScalingOffset;
        set => base.ScalingOffset = value;
    }
    /// <summary>
    /// The unit for this value node.
    /// </summary>
    public new string Unit
    {
        get => base.Unit;
        set => base.Unit = value;
    }
    /// <summary>
    /// The optional format
    /// </summary>
    public new string Format
    {
        get => base.Format;
        set => base.Format = value;
    }
    /// <summary>
    /// The history options defined for this node.
    /// </summary>
    public new CodabixNodeHistoryOptions? HistoryOptions
    {
        get => base.HistoryOptions;
        set => base.HistoryOptions = value;
    }
    /// <summary>
    /// The history interval defined for this node.
    /// </summary>
    public new int? HistoryInterval
    {
        get => base.HistoryInterval;
        set => base.HistoryInterval = value;
    }
}
