using System.ComponentModel.DataAnnotations;

namespace Codabix.Web;

/// <summary>
/// Re-declares base properties with new so they appear on this type; each forwards to the base, so
/// both views share one value.
/// </summary>
public class UpdateValueNode : UpdateNode
{
    /// <summary>
    /// Specifies the type of the value.
    /// </summary>
    public new CodabixType ValueType { get => base.ValueType; set => base.ValueType = value; }

    /// <summary>
    ///  The location of the value.
    /// </summary>
    [MaxLength(200)]
    public new string Location { get => base.Location; set => base.Location = value; }

    /// <summary>
    /// Low threshold value.
    /// </summary>
    public new double? MinValue { get => base.MinValue; set => base.MinValue = value; }
    /// <summary>
    /// High threshold value.
    /// </summary>
    public new double? MaxValue { get => base.MaxValue; set => base.MaxValue = value; }
    /// <summary>
    /// Specifies the hysteresis.
    /// </summary>
    public new double? Hysteresis { get => base.Hysteresis; set => base.Hysteresis = value; }
    /// <summary>
    /// The current value is scaled by this factor.
    /// </summary>
    public new double? ScalingFactor { get => base.ScalingFactor; set => base.ScalingFactor = value; }
    /// <summary>
    /// The offset this added to the scaled value.
    /// </summary>
    public new double? ScalingOffset { get => base.ScalingOffset; set => base.ScalingOffset = value; }
    /// <summary>
    /// The unit of the value.
    /// </summary>
    public new string Unit { get => base.Unit; set => base.Unit = value; }
    /// <summary>
    /// Specifies the format of the value.
    /// </summary>
    public new string Format { get => base.Format; set => base.Format = value; }
    /// <summary>
    /// Specifies the history options.
    /// </summary>
    public new CodabixNodeHistoryOptions? HistoryOptions { get => base.HistoryOptions; set => base.HistoryOptions = value; }
    /// <summary>
    /// Specifies the history interval.
    /// </summary>
    public new int? HistoryInterval { get => base.HistoryInterval; set => base.HistoryInterval = value; }
}
