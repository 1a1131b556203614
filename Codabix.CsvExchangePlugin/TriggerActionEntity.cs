/*
 * Configuration entity for one trigger action, made of an action type, a node member and a value.
 * Writes are open only to the node member, and only on creation; that member is never loaded, and
 * it is saved with the silent option cleared.
 */
using Codabix;
using Codabix.CsvExchangePlugin;
using Codabix.EntityModel;

[CodabixEntity]
[CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.All, Exclude = CodabixNodePropertyAccess.Create | CodabixNodePropertyAccess.Delete)]
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.Execute)]
[CodabixEntityResources(typeof(CsvResources), Name = "TriggerAction")]
internal sealed class TriggerActionEntity : CodabixEntityObject
{
    /// <summary>
    /// The action has no setter and reads as WriteNodeValue when nothing is stored.
    /// </summary>
    [CodabixEntity(Order = 0, DefaultValue = TriggerActionType.WriteNodeValue)]
    public TriggerActionType Action => GetValue(defaultValue: TriggerActionType.WriteNodeValue);

    /// <summary>
    /// The getter always yields null.
    /// </summary>
    [CodabixEntity(Order = 10), CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.Create)]
    public string? Node => null;

    [CodabixEntity(Order = 20)]
    public string? Value { get => GetValue<string?>(); set => SetValue(value: value); }

    /// <summary>
    /// When the entity is unbound, the base entity type is used instead.
    /// </summary>
    protected override CodabixEntityType EntityType => Binding.IsBound ? CodabixEntityType.GetType(Binding.Node.Type, Binding.Node.PathType, Binding.Node.ValueType) : base.EntityType;

    protected override void LoadCore(CodabixEntityLoadSettings settings, ICodabixEntityMember member)
    {
        // Node is skipped on load, so only the other members are filled from stored values.
        if (ReferenceEquals(member, Members[nameof(Node)]))
            return;

        base.LoadCore(settings, member);
    }

    protected override void SaveCore(CodabixEntitySaveSettings settings, ICodabixEntityMember member)
    {
        // Saving the node member clears Silent before the base save, while other members keep
        // their options.
        if (ReferenceEquals(member, Members[nameof(Node)]))
            settings.Options &= ~CodabixEntitySaveOptions.Silent;

        base.SaveCore(settings, member);
    }
}
