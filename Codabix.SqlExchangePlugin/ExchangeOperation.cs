using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Codabix;
using Codabix.EntityModel;
using Codabix.NodeConfiguration;

/// <summary>
/// The base class for all operations of a database channel.
/// </summary>
[CodabixEntity]
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.Read)]
[CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.All, Exclude = CodabixNodePropertyAccess.NodeConfiguration | CodabixNodePropertyAccess.Caption)]
internal abstract partial class ExchangeOperation : CodabixEntityObject
{
    /// <summary>
    /// Gets a value indicating whether this operation has a return value.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance has return value; otherwise, <c>false</c>.
    /// </value>
    public abstract bool HasReturnValue { get; }

    /// <summary>
    /// Gets the input parameters.
    /// </summary>
    [CodabixEntity(Order = 10)]
    public ExchangeEntity In
    {
        // Stored by the entity model, ordered before Out by the Order values 10 and 20.
        get { return GetValue<ExchangeEntity>(); }
    }

    /// <summary>
    /// Gets the output parameters.
    /// </summary>
    [CodabixEntity(Order = 20)]
    public OutParameters Out
    {
        get { return GetValue<OutParameters>(); }
    }

    /// <summary>
    /// Gets or sets the node command adapter of this operation.
    /// </summary>
    public NodeCommandHost.NodeCommandAdapter NodeCommand
    {
        // Unlike In and Out, this is held in a plain field rather than read through GetValue.
        get { return _nodeCommand; }
        set { _nodeCommand = value; }
    }

    /// <summary>
    /// Gets the entity type of this object.
    /// </summary>
    protected override CodabixEntityType EntityType
    {
        // When bound, the entity type is derived from the node's Type, PathType and ValueType.
        // When unbound, the base type is used.
        get
        {
            // Binding is read once, so IsBound and Node come from the same binding.
            CodabixEntityBinding binding = Binding;
            if (binding.IsBound)
            {
                ICodabixNode node = binding.Node;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }
            return base.EntityType;
        }
    }
}
