/*
 * Unkeyed configuration entity for one comparison on a parameter. It can be switched on and
 * negated, and it either fires on any change of the parameter or compares it with an operand using
 * an operator. Values are read through GetValue from the entity's members.
 */
using Codabix.EntityModel;
using Codabix.EuromapDevicePlugin;

[CodabixEntity(Name = "Condition", KeyType = CodabixEntityKeyType.None)]
internal sealed class Condition : CodabixEntityObject
{
    [CodabixEntity(DefaultValue = false, Description = "Whether the condition is to be used.", Order = 10)]
    public bool Enabled
    {
        get { return this.GetValue<bool>(); }
    }

    [CodabixEntity(DefaultValue = false, Description = "Whether the condition is to be negated.", Order = 20)]
    public bool Negate
    {
        get { return this.GetValue<bool>(); }
    }

    [CodabixEntity(DefaultValue = "", Description = "The parameter identifier to be used for the comparison.", Order = 30)]
    public string Parameter
    {
        get { return this.GetValue<string>(); }
    }

    /// <summary>
    /// When true, the Operator and Operand members are not used for the comparison, as their
    /// descriptions state.
    /// </summary>
    [CodabixEntity(DefaultValue = false, Description = "Specifies if cycle should be recorded if the parameter changes, instead of comparing it to a specified value.", Order = 40)]
    public bool ParameterChange
    {
        get { return this.GetValue<bool>(); }
    }

    [CodabixEntity(DefaultValue = DeviceOperator.Equals, Description = "The parameter operator to be used for the comparison, if '{ParameterChange}' is false.", Order = 50)]
    public DeviceOperator Operator
    {
        // Unlike the other getters, passes Equals explicitly as the fallback, matching the
        // attribute default.
        get { return this.GetValue<DeviceOperator>(nameof(Operator), DeviceOperator.Equals); }
    }

    /// <summary>
    /// Has no DefaultValue, unlike the other members.
    /// </summary>
    [CodabixEntity(Description = "The parameter operand to be used for the comparison, if '{ParameterChange}' is false.", Order = 60)]
    public ConditionOperand Operand
    {
        get { return this.GetValue<ConditionOperand>(); }
    }
}
