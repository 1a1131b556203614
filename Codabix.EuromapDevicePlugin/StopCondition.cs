/*
 * Mirrors the start condition for stopping a report, as an entity named Stop with a read-only key,
 * made up of the condition kind, a stop time, and a parameter comparison built from an identifier,
 * an operator and an operand.
 */
#nullable enable
using System;
using Codabix.EntityModel;
using Codabix.EuromapDevicePlugin;

[CodabixEntity(
    Name = "Stop",
    KeyType = CodabixEntityKeyType.Readonly
)]
internal sealed class StopCondition : CodabixEntityObject
{
    /// <summary>
    /// Condition and Operator pass their enum defaults, None and Equals, directly, and GetValue
    /// infers its type from them.
    /// </summary>
    [CodabixEntity(
        DefaultValue = DeviceScheduleCondition.None,
        Description = "The kind of condition that is to be used.",
        Order = 10)]
    public DeviceScheduleCondition Condition
        => GetValue(nameof(Condition), DeviceScheduleCondition.None);

    /// <summary>
    /// Time has no attribute default and passes null to GetValue, so an unset stop time stays
    /// distinct from any real DateTime.
    /// </summary>
    [CodabixEntity(
        Description = "The date and time before which the report should be stopped.",
        Order = 20)]
    public DateTime? Time
        => GetValue<DateTime?>(nameof(Time), default);

    [CodabixEntity(
        DefaultValue = "",
        Description = "The parameter identifier to be used for the comparison.",
        Order = 30)]
    public String? Parameter
        => GetValue<String?>(nameof(Parameter), default);

    [CodabixEntity(
        DefaultValue = DeviceOperator.Equals,
        Description = "The parameter operator to be used for the comparison.",
        Order = 40)]
    public DeviceOperator Operator
        => GetValue(nameof(Operator), DeviceOperator.Equals);

    [CodabixEntity(
        Description = "The parameter operand to be used for the comparison.",
        Order = 50)]
    public ScheduleOperand? Operand
        => GetValue<ScheduleOperand?>(nameof(Operand), default);
}
