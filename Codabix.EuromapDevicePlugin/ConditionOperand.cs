/*
 * Operand entity with a type selector and three value slots: number, string and boolean. Each
 * property reads from the entity store and falls back to its own default.
 */
using Codabix.EntityModel;
using Codabix.EuromapDevicePlugin;

[CodabixEntity(Name = "Operand", KeyType = CodabixEntityKeyType.NonEmptyString)]
internal sealed class ConditionOperand : CodabixEntityObject
{
    /// <summary>
    /// When nothing is stored, the getters return String, 0.0, null and false.
    /// </summary>
    [CodabixEntity(DefaultValue = DeviceConditionOperandType.String, Description = "The operand type to be used.", Order = 10)]
    public DeviceConditionOperandType OperandType => base.GetValue(TextLookup.yg(-715692459), DeviceConditionOperandType.String);

    [CodabixEntity(Description = "The numeric operand.", Order = 20)]
    public double Number => base.GetValue(TextLookup.yg(-715692485), 0.0);

    [CodabixEntity(Description = "The string operand.", Order = 30)]
    public string String => base.GetValue(TextLookup.yg(-715692490), (string)null);

    [CodabixEntity(Description = "The boolean operand.", Order = 40)]
    public bool Boolean => base.GetValue(TextLookup.yg(-715692511), false);
}
