/*
 * Configuration entity for one sync trigger: a condition with an interval and a value, a node
 * member, and four action collections for before and after reads and writes. Members are ordered
 * by their Order values. Loading skips the node member, and saving that member clears the silent
 * option. After every save, the four action collections receive the same attached item
 * configuration.
 */
using Codabix;
using Codabix.CsvExchangePlugin;
using Codabix.EntityModel;
using Codabix.NodeConfiguration;

[CodabixEntity]
[CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.All, Exclude = CodabixNodePropertyAccess.Create | CodabixNodePropertyAccess.Delete)]
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.Execute)]
[CodabixEntityResources(typeof(CsvDiagnostics), Name = "Trigger")]
internal sealed class CsvTriggerEntity : CodabixEntityObject
{
    /// <summary>
    /// With no stored value, the condition reads as Interval and the interval as 1000.
    /// </summary>
    [CodabixEntity(Order = 0, DefaultValue = TriggerType.Interval)]
    public TriggerType Condition { get => GetValue(defaultValue: TriggerType.Interval); set => SetValue(value: value); }

    [CodabixEntity(Order = 10, DefaultValue = 1000)]
    public int Interval { get => GetValue(defaultValue: 1000); set => SetValue(value: value); }

    /// <summary>
    /// The getter always yields null, and the write access attribute opens this member only for
    /// creation.
    /// </summary>
    [CodabixEntity(Order = 20), CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.Create)]
    public string? Node => null;

    [CodabixEntity(Order = 30)]
    public string? Value { get => GetValue<string?>(); set => SetValue(value: value); }

    /// <summary>
    /// The four action collections have no setters; their values are only read from what is stored.
    /// </summary>
    [CodabixEntity(Order = 40)]
    public FileTriggerActions? BeforeReadActions => GetValue<FileTriggerActions?>();

    [CodabixEntity(Order = 50)]
    public FileTriggerActions? AfterReadActions => GetValue<FileTriggerActions?>();

    [CodabixEntity(Order = 60)]
    public FileTriggerActions? BeforeWriteActions => GetValue<FileTriggerActions?>();

    [CodabixEntity(Order = 70)]
    public FileTriggerActions? AfterWriteActions => GetValue<FileTriggerActions?>();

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
        // Saving the node member clears the Silent option before the base save, so that member is
        // not saved silently; other members keep the options they were given.
        if (ReferenceEquals(member, Members[nameof(Node)]))
            settings.Options &= ~CodabixEntitySaveOptions.Silent;

        base.SaveCore(settings, member);
    }

    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        base.SaveCore(settings);

        // Each collection keys its attached configuration on the Action member and lists the
        // Action and Value paths. The null-forgiving operator expects the collections to exist
        // once the base save has run.
        BeforeReadActions!.SetAttachedItemConfiguration(nameof(TriggerActionEntity.Action), new CodabixNodePath[] { (CodabixNodePath)nameof(TriggerActionEntity.Action), (CodabixNodePath)nameof(Value) });
        AfterReadActions!.SetAttachedItemConfiguration(nameof(TriggerActionEntity.Action), new CodabixNodePath[] { (CodabixNodePath)nameof(TriggerActionEntity.Action), (CodabixNodePath)nameof(Value) });
        BeforeWriteActions!.SetAttachedItemConfiguration(nameof(TriggerActionEntity.Action), new CodabixNodePath[] { (CodabixNodePath)nameof(TriggerActionEntity.Action), (CodabixNodePath)nameof(Value) });
        AfterWriteActions!.SetAttachedItemConfiguration(nameof(TriggerActionEntity.Action), new CodabixNodePath[] { (CodabixNodePath)nameof(TriggerActionEntity.Action), (CodabixNodePath)nameof(Value) });
    }
}
