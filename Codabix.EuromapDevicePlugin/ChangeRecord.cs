using Codabix;
using Codabix.EntityModel;
using System;

/// <summary>
/// Defines a data container.
/// </summary>
[CodabixEntity(
    Name = "Data",
    KeyType = CodabixEntityKeyType.None)]
internal sealed class ChangeRecord : CodabixEntityObject
{
    /// <summary>
    /// Gets the parameter identifier.
    /// </summary>
    [CodabixEntity(Order = 10)]
    [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Write)]
    public string Parameter
    {
        // Write access is excluded for every data member, so a record can only be read through the
        // entity model.
        get { return this.GetValue<string>(); }
    }

    /// <summary>
    /// Gets the old value.
    /// </summary>
    [CodabixEntity(Order = 20)]
    [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Write)]
    public string OldValue
    {
        get { return this.GetValue<string>(); }
    }

    /// <summary>
    /// Gets the new value.
    /// </summary>
    [CodabixEntity(Order = 30)]
    [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Write)]
    public string NewValue
    {
        get { return this.GetValue<string>(); }
    }

    /// <summary>
    /// Gets the change reason.
    /// </summary>
    [CodabixEntity(Order = 40)]
    [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Write)]
    public string Reason
    {
        get { return this.GetValue<string>(); }
    }

    /// <summary>
    /// Gets the actual time the parameter was changed.
    /// </summary>
    [CodabixEntity(Order = 50)]
    [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Write)]
    public DateTime Time
    {
        get { return this.GetValue<DateTime>(); }
    }

    /// <summary>
    /// Gets the node containing the value of the <see cref="Parameter"/> member.
    /// </summary>
    public ICodabixNode ParameterNode
    {
        get
        {
            // Throws instead of returning null when the member is missing or has no bound node, so
            // callers can use the result without a null check.
            return (this.GetMember(nameof(Parameter))?.Binding?.Node) ?? throw new InvalidOperationException("To read member values, they must be bount to a specific node.");
        }
    }

    /// <summary>
    /// Gets the node containing the value of the <see cref="OldValue"/> member.
    /// </summary>
    public ICodabixNode OldValueNode
    {
        get
        {
            // Same rule as ParameterNode: fails unless OldValue is bound to a node.
            return (this.GetMember(nameof(OldValue))?.Binding?.Node) ?? throw new InvalidOperationException("To read member values, they must be bount to a specific node.");
        }
    }

    /// <summary>
    /// Gets the node containing the value of the <see cref="NewValue"/> member.
    /// </summary>
    public ICodabixNode NewValueNode
    {
        get
        {
            // Same rule as ParameterNode: fails unless NewValue is bound to a node.
            return (this.GetMember(nameof(NewValue))?.Binding?.Node) ?? throw new InvalidOperationException("To read member values, they must be bount to a specific node.");
        }
    }

    /// <summary>
    /// Gets the node containing the value of the <see cref="Reason"/> member.
    /// </summary>
    public ICodabixNode ReasonNode
    {
        get
        {
            // Same rule as ParameterNode: fails unless Reason is bound to a node.
            return (this.GetMember(nameof(Reason))?.Binding?.Node) ?? throw new InvalidOperationException("To read member values, they must be bount to a specific node.");
        }
    }

    /// <summary>
    /// Gets the node containing the value of the <see cref="Time"/> member.
    /// </summary>
    public ICodabixNode TimeNode
    {
        get
        {
            // Same rule as ParameterNode: fails unless Time is bound to a node.
            return (this.GetMember(nameof(Time))?.Binding?.Node) ?? throw new InvalidOperationException("To read member values, they must be bount to a specific node.");
        }
    }
}
