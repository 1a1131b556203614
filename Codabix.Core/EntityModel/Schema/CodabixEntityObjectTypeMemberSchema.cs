/*
 * Describes one member of an entity object type by reading entity attributes from a reflected
 * member and merging them with the enclosing type schema and base-class defaults. Each constructor
 * passes its arguments to the base and then calls Init, which stores the member and type schema
 * and reads each attribute once into a field. The properties then work only from those cached
 * fields. Many settings resolve in order: member attribute, then type schema, then base value;
 * display name and description consult resource lookup first. The class also acts as a resource
 * container whose parent is the owner, when the owner is one, and whose managers come from a
 * resources attribute.
 */
namespace Codabix.EntityModel.Schema;

using Codabix;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Lorvirix;
using Lorvirix.Resources;

public class CodabixEntityObjectTypeMemberSchema : CodabixEntityObjectMemberSchema, ICodabixEntityReflectionSchema, ICodabixEntityResourceContainer
{
    private CodabixEntityAttribute? entityAttribute;

    private CodabixEntityBindingAttribute? bindingAttribute;

    private CodabixEntityHistoryAttribute? historyAttribute;

    private CodabixEntityIdentifierAttribute? identifierAttribute;

    private CodabixEntityOperationAccessAttribute? operationAccessAttribute;

    private CodabixEntityReadAccessAttribute? readAccessAttribute;

    private CodabixEntityResourcesAttribute? resourcesAttribute;

    private CodabixEntityWriteAccessAttribute? writeAccessAttribute;

    private ICodabixEntityObjectTypeSchema typeSchema;

    private MemberInfo member;

    public CodabixEntityObjectTypeMemberSchema(ICodabixEntitySchema owner, ICodabixEntityObjectTypeSchema schema, string name, MemberInfo target)
        : base(owner, schema, name)
    {
        Init(schema, target);
    }

    public CodabixEntityObjectTypeMemberSchema(ICodabixEntitySchema owner, ICodabixEntityObjectTypeSchema schema, string name, MemberInfo target, int quantity)
        : base(owner, schema, name, quantity)
    {
        Init(schema, target);
    }

    public CodabixEntityObjectTypeMemberSchema(ICodabixEntitySchema owner, ICodabixEntityObjectTypeSchema schema, string name, MemberInfo target, CodabixEntityMemberQuantity quantity)
        : base(owner, schema, name, quantity)
    {
        Init(schema, target);
    }

    /// <summary>
    /// A Default mode from the attribute or the type schema goes to base.BindingMode. Example: no
    /// binding attribute and a type schema mode of Default gives base.BindingMode. An attribute
    /// that says Default skips the type schema entirely.
    /// </summary>
    public override CodabixEntityBindingMode BindingMode => (this.bindingAttribute?.Mode ?? this.typeSchema.BindingMode) switch
    {
        CodabixEntityBindingMode.Default => base.BindingMode,
        CodabixEntityBindingMode b => b
    };

    public override string Description => ResourceLookup.Resolve(this, "Description") ?? this.entityAttribute?.Description ?? this.typeSchema.Description ?? base.Description;

    public override string DisplayName => ResourceLookup.ResolveDisplayName(this) ?? this.entityAttribute?.DisplayName ?? this.typeSchema.DisplayName ?? base.DisplayName;

    /// <summary>
    /// This tests for empty as well as null, so an empty resource string or attribute text counts
    /// as absent here. Description still returns that empty text, because ?? only skips null.
    /// </summary>
    public override bool HasDescription => !string.IsNullOrEmpty(ResourceLookup.Resolve(this, "Description")) || !string.IsNullOrEmpty(this.entityAttribute?.Description) ? true : this.typeSchema.HasDescription;

    public override bool HasDisplayName => !string.IsNullOrEmpty(ResourceLookup.ResolveDisplayName(this)) || !string.IsNullOrEmpty(this.entityAttribute?.DisplayName) ? true : this.typeSchema.HasDisplayName;

    /// <summary>
    /// Without a history attribute this is false and never asks the type schema, although
    /// HistoryInterval does fall back to the type schema.
    /// </summary>
    public override bool HasHistoryInterval => (this.historyAttribute != null) ? this.historyAttribute.HasInterval : false;

    public override bool HasHistoryOptions => this.historyAttribute != null;

    public override bool HasHistoryResolution => (this.historyAttribute != null) ? this.historyAttribute.HasResolution : false;

    /// <summary>
    /// An attribute name that is null or empty defers to base.HasName.
    /// </summary>
    public override bool HasName => string.IsNullOrEmpty(this.entityAttribute?.Name) ? base.HasName : true;

    public override bool HasOperationAccess => (this.operationAccessAttribute != null) ? true : base.HasOperationAccess;

    public override bool HasReadAccess => (this.readAccessAttribute != null) ? true : base.HasReadAccess;

    public override bool HasWriteAccess => (this.writeAccessAttribute != null) ? true : base.HasWriteAccess;

    public override int? HistoryInterval => this.historyAttribute?.Interval ?? this.typeSchema.HistoryInterval ?? base.HistoryInterval;

    /// <summary>
    /// None is handled like Default for binding: it falls through to base.HistoryOptions rather
    /// than being returned.
    /// </summary>
    public override CodabixNodeHistoryOptions HistoryOptions => (this.historyAttribute?.Options ?? this.typeSchema.HistoryOptions) switch
    {
        CodabixNodeHistoryOptions.None => base.HistoryOptions,
        CodabixNodeHistoryOptions b => b
    };

    public override double? HistoryResolution => this.historyAttribute?.Resolution ?? this.typeSchema.HistoryResolution ?? base.HistoryResolution;

    /// <summary>
    /// There is no base fallback here; the identifier comes from the attribute or else the type
    /// schema.
    /// </summary>
    public override Guid Identifier => this.identifierAttribute?.Value ?? this.typeSchema.Identifier;

    public override CodabixEntityKeyType KeyType => this.entityAttribute?.KeyTypeValue ?? this.typeSchema.KeyType;

    /// <summary>
    /// The resources attribute can give the resource container a name that differs from the schema
    /// Name.
    /// </summary>
    string ICodabixEntityResourceContainer.Name => this.resourcesAttribute?.Name ?? Name;

    public override CodabixNodeOperationAccess OperationAccess => this.operationAccessAttribute?.Access ?? this.typeSchema.OperationAccess;

    /// <summary>
    /// Order skips the type schema and goes from the attribute straight to base.Order.
    /// </summary>
    public override int Order => this.entityAttribute?.Order ?? base.Order;

    string ICodabixEntityResourceContainer.Path => ResourceLookup.Resolve(this);

    ICodabixEntityResourceContainer? ICodabixEntityResourceContainer.Parent => Owner as ICodabixEntityResourceContainer;

    public override CodabixNodePropertyAccess ReadAccess => this.readAccessAttribute?.Access ?? this.typeSchema.ReadAccess;

    public Type ReflectedType => this.typeSchema.ReflectedType;

    public ICustomAttributeProvider Target => this.member;

    public override CodabixNodePropertyAccess WriteAccess => this.writeAccessAttribute?.Access ?? this.typeSchema.WriteAccess;

    /// <summary>
    /// Yields at most one manager. The sequence is empty when there is no resources attribute or
    /// its Type is null.
    /// </summary>
    IEnumerable<ResourceManager> ICodabixEntityResourceContainer.GetManagers()
    {
        Type? b;
        b = this.resourcesAttribute?.Type;
        if (b != null)
        {
            yield return ResourceResolver.ResolveManager(b);
        }
    }

    /// <summary>
    /// Every property reads the fields set here, so every constructor must call Init before any
    /// property is used.
    /// </summary>
    private void Init(ICodabixEntityObjectTypeSchema schema, MemberInfo target)
    {
        // The target is checked before any field is assigned, but schema is not checked at this
        // point.
        Guard.DenyNull(target, "target", false);
        this.member = target;
        this.typeSchema = schema;
        // GetCustomAttribute<T> returns null when the attribute is absent, which the ?. chains in
        // the properties expect. It throws AmbiguousMatchException when the attribute appears more
        // than once.
        this.entityAttribute = this.member.GetCustomAttribute<CodabixEntityAttribute>();
        this.bindingAttribute = this.member.GetCustomAttribute<CodabixEntityBindingAttribute>();
        this.historyAttribute = this.member.GetCustomAttribute<CodabixEntityHistoryAttribute>();
        this.identifierAttribute = this.member.GetCustomAttribute<CodabixEntityIdentifierAttribute>();
        this.operationAccessAttribute = this.member.GetCustomAttribute<CodabixEntityOperationAccessAttribute>();
        this.readAccessAttribute = this.member.GetCustomAttribute<CodabixEntityReadAccessAttribute>();
        this.resourcesAttribute = this.member.GetCustomAttribute<CodabixEntityResourcesAttribute>();
        this.writeAccessAttribute = this.member.GetCustomAttribute<CodabixEntityWriteAccessAttribute>();
    }
}
