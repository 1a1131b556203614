/*
 * Operand entity with a type selector, a number and a string, reading the same keys as the
 * matching condition operand properties. Unset values read as String, 0.0 and null.
 */
using Codabix.EntityModel;
using Codabix.EuromapDevicePlugin;

[CodabixEntity(Name = "Operand", KeyType = CodabixEntityKeyType.NonEmptyString)]
internal sealed class ScheduleOperand : CodabixEntityObject
{
    [CodabixEntity(DefaultValue = DeviceScheduleOperandType.String, Description = "The operand type to be used.", Order = 10)]
    public DeviceScheduleOperandType OperandType => base.GetValue(TextLookup.yg(-715692459), DeviceScheduleOperandType.String);

    [CodabixEntity(Description = "The numeric operand.", Order = 20)]
    public double Number => base.GetValue(TextLookup.yg(-715692485), 0.0);

    [CodabixEntity(Description = "The string operand.", Order = 30)]
    public string String => base.GetValue(TextLookup.yg(-715692490), (string)null);
}
