/*
 * Describes one reflected method parameter as an entity schema node by reading Codabix attributes
 * from its ParameterInfo once, at construction. Each setting is then resolved along a fallback
 * chain: first the parameter's own resource or attribute, then the schema of the parameter's
 * object type, then the base class value. The constructors work out the argument direction before
 * the base constructor runs and then call Initialize to cache the attributes, so every override
 * reads fields that construction has already filled. The class is also a resource container whose
 * parent is the owning method schema and whose resource managers come from the resources
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Resources;
using Lorvirix;
using Lorvirix.Resources;

namespace Codabix.EntityModel.Schema
{
    /// <summary>
    /// Parameter schema whose answers come from attributes on the parameter first and from the
    /// parameter's object-type schema second.
    /// </summary>
    public class CodabixEntityObjectTypeParameterSchema : CodabixEntityObjectParameterSchema, ICodabixEntityReflectionSchema, ICodabixEntityResourceContainer
    {
        #region Fields

        /// <summary>
        /// Each cached attribute below is null when the parameter does not carry it, and the
        /// properties treat null as "not set here".
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CodabixEntityAttribute entityAttribute;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CodabixEntityBindingAttribute bindingAttribute;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CodabixEntityHistoryAttribute historyAttribute;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CodabixEntityIdentifierAttribute identifierAttribute;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CodabixEntityOperationAccessAttribute operationAccessAttribute;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CodabixEntityReadAccessAttribute readAccessAttribute;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CodabixEntityResourcesAttribute resourcesAttribute;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CodabixEntityWriteAccessAttribute writeAccessAttribute;

        /// <summary>
        /// Second level of every fallback chain; Identifier, KeyType and the access and history
        /// properties dereference it directly, so it has to be non-null.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ICodabixEntityObjectTypeSchema typeSchema;

        /// <summary>
        /// Reflected parameter that supplies the attributes and the direction; Initialize rejects
        /// null.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ParameterInfo target;

        #endregion

        #region Constructors

        /// <summary>
        /// The direction is computed in a static call because the base constructor needs it before
        /// any instance field exists; a null target is rejected there first.
        /// </summary>
        public CodabixEntityObjectTypeParameterSchema(ICodabixEntityMethodMemberSchema owner, ICodabixEntityObjectTypeSchema schema, string name, ParameterInfo target)
            : base(owner, schema, name, CodabixEntityObjectTypeParameterSchema.GetDirection(target))
        {
            this.Initialize(schema, target);
        }
        /// <summary>
        /// Same as above, with the quantity given as a plain count.
        /// </summary>
        public CodabixEntityObjectTypeParameterSchema(ICodabixEntityMethodMemberSchema owner, ICodabixEntityObjectTypeSchema schema, string name, ParameterInfo target, int quantity)
            : base(owner, schema, name, quantity, CodabixEntityObjectTypeParameterSchema.GetDirection(target))
        {
            this.Initialize(schema, target);
        }
        /// <summary>
        /// Same as above, with the quantity given as a CodabixEntityMemberQuantity value.
        /// </summary>
        public CodabixEntityObjectTypeParameterSchema(ICodabixEntityMethodMemberSchema owner, ICodabixEntityObjectTypeSchema schema, string name, ParameterInfo target, CodabixEntityMemberQuantity quantity)
            : base(owner, schema, name, quantity, CodabixEntityObjectTypeParameterSchema.GetDirection(target))
        {
            this.Initialize(schema, target);
        }

        #endregion

        #region Properties

        public override CodabixEntityBindingMode BindingMode
        {
            get
            {
                // Inherited, whether it comes from the attribute or from the type schema, hands
                // the decision to the base class.
                CodabixEntityBindingMode bindingMode = this.bindingAttribute?.Mode ?? this.typeSchema.BindingMode;
                if (bindingMode == CodabixEntityBindingMode.Inherited)
                {
                    bindingMode = base.BindingMode;
                }

                return bindingMode;
            }
        }

        /// <summary>
        /// Lookup order: localized resource, then the attribute text, then the type schema, then
        /// the base value.
        /// </summary>
        public override string Description => ResourceContainerHelper.Resolve(this, "Description") ?? this.entityAttribute?.Description ?? this.typeSchema.Description ?? base.Description;

        public override string DisplayName => ResourceContainerHelper.ResolveDisplayName(this) ?? this.entityAttribute?.DisplayName ?? this.typeSchema.DisplayName ?? base.DisplayName;

        /// <summary>
        /// Counts only parameter-level sources, so it can be false while Description returns text
        /// taken from the type schema.
        /// </summary>
        public override bool HasDescription => !string.IsNullOrEmpty(ResourceContainerHelper.Resolve(this, "Description")) || !string.IsNullOrEmpty(this.entityAttribute?.Description);

        /// <summary>
        /// Like HasDescription, this ignores the display name that the type schema or the base
        /// class would supply.
        /// </summary>
        public override bool HasDisplayName => !string.IsNullOrEmpty(ResourceContainerHelper.ResolveDisplayName(this)) || !string.IsNullOrEmpty(this.entityAttribute?.DisplayName);

        public override bool HasHistoryInterval => ReferenceEquals(this.historyAttribute, null) ? false : this.historyAttribute.HasInterval;

        /// <summary>
        /// Any history attribute counts as history options, whatever values it holds.
        /// </summary>
        public override bool HasHistoryOptions => ReferenceEquals(this.historyAttribute, null) ? false : true;

        public override bool HasHistoryResolution => ReferenceEquals(this.historyAttribute, null) ? false : this.historyAttribute.HasResolution;

        /// <summary>
        /// A non-empty attribute name is enough; a null or empty name defers to the base answer.
        /// </summary>
        public override bool HasName =>
        (ReferenceEquals(this.entityAttribute, null) ? null : this.entityAttribute.Name) is string text && !string.IsNullOrEmpty(text) ? true : base.HasName;

        /// <summary>
        /// The mere presence of the attribute reports access as set, regardless of the access value
        /// it holds.
        /// </summary>
        public override bool HasOperationAccess => ReferenceEquals(this.operationAccessAttribute, null) ? base.HasOperationAccess : true;

        public override bool HasReadAccess => ReferenceEquals(this.readAccessAttribute, null) ? base.HasReadAccess : true;

        public override bool HasWriteAccess => ReferenceEquals(this.writeAccessAttribute, null) ? base.HasWriteAccess : true;

        public override int? HistoryInterval
        {
            get
            {
                CodabixEntityHistoryAttribute attribute = this.historyAttribute;

                // An attribute that is present wins even when its Interval is null; only an absent
                // attribute falls back to the type schema and then the base.
                if (attribute is null)
                {
                    int? interval = this.typeSchema.HistoryInterval;
                    if (interval is { })
                    {
                        return interval;
                    }

                    return base.HistoryInterval;
                }

                return attribute.Interval;
            }
        }

        public override CodabixNodeHistoryOptions HistoryOptions
        {
            get
            {
                CodabixNodeHistoryOptions historyOptions = this.historyAttribute?.Options ?? this.typeSchema.HistoryOptions;
                // None is treated as "unset", so an attribute that explicitly gives None still
                // falls through to the base options.
                if (historyOptions == CodabixNodeHistoryOptions.None)
                {
                    historyOptions = base.HistoryOptions;
                }

                return historyOptions;
            }
        }

        public override double? HistoryResolution
        {
            get
            {
                CodabixEntityHistoryAttribute attribute = this.historyAttribute;

                // Same precedence as HistoryInterval: a present attribute is final, even with a
                // null Resolution.
                if (attribute is null)
                {
                    double? resolution = this.typeSchema.HistoryResolution;
                    if (resolution is { })
                    {
                        return resolution;
                    }

                    return base.HistoryResolution;
                }

                return attribute.Resolution;
            }
        }

        /// <summary>
        /// There is no base-class fallback here; without the attribute, the type schema's
        /// identifier is always used.
        /// </summary>
        public override Guid Identifier => this.identifierAttribute?.Value ?? this.typeSchema.Identifier;

        public override CodabixEntityKeyType KeyType => this.entityAttribute?.KeyTypeValue ?? this.typeSchema.KeyType;

        /// <summary>
        /// Resource key name: the resources attribute's name if given, otherwise the schema name.
        /// </summary>
        string ICodabixEntityResourceContainer.Name
        {
            get
            {
                string resource = this.resourcesAttribute?.Name;
                if (resource is null)
                {
                    resource = this.Name;
                }

                return resource;
            }
        }

        public override CodabixNodeOperationAccess OperationAccess => this.operationAccessAttribute?.Access ?? this.typeSchema.OperationAccess;

        public override int Order => this.entityAttribute?.Order ?? base.Order;

        /// <summary>
        /// Path is built by the helper from this container's name and parents.
        /// </summary>
        string ICodabixEntityResourceContainer.Path => ResourceContainerHelper.Resolve(this);

        /// <summary>
        /// Chains resource lookup to the owning method schema; this is null if the owner is not a
        /// resource container.
        /// </summary>
        ICodabixEntityResourceContainer ICodabixEntityResourceContainer.Parent => base.Owner as ICodabixEntityResourceContainer;

        public override CodabixNodePropertyAccess ReadAccess => this.readAccessAttribute?.Access ?? this.typeSchema.ReadAccess;

        public Type ReflectedType => this.typeSchema.ReflectedType;

        public ICustomAttributeProvider Target => this.target;

        public override CodabixNodePropertyAccess WriteAccess => this.writeAccessAttribute?.Access ?? this.typeSchema.WriteAccess;

        #endregion

        #region Methods

        /// <summary>
        /// Out parameters and the return parameter, which reflection reports with Position -1, are
        /// outputs; everything else is an input.
        /// </summary>
        private static CodabixNodeArgumentDirection GetDirection(ParameterInfo target)
        {
            Guard.DenyNull(target, "target");

            if (target.IsOut || target.Position == -1)
            {
                return CodabixNodeArgumentDirection.Output;
            }

            return CodabixNodeArgumentDirection.Input;
        }

        /// <summary>
        /// Yields no managers when the parameter has no resources attribute or that attribute has
        /// no type; otherwise it yields exactly one.
        /// </summary>
        IEnumerable<ResourceManager> ICodabixEntityResourceContainer.GetManagers()
        {
            Type type = this.resourcesAttribute?.Type;
            if (!(type is null))
            {
                yield return ResourceResolver.ResolveManager(type);
            }
        }
        
        private void Initialize(ICodabixEntityObjectTypeSchema schema, ParameterInfo target)
        {
            Guard.DenyNull(target, "target");

            // The target is stored before the attribute reads that go through this.target.
            this.target = target;

            this.typeSchema = schema;
            this.entityAttribute = this.target.GetCustomAttribute<CodabixEntityAttribute>();
            this.bindingAttribute = this.target.GetCustomAttribute<CodabixEntityBindingAttribute>();
            this.historyAttribute = this.target.GetCustomAttribute<CodabixEntityHistoryAttribute>();
            this.identifierAttribute = this.target.GetCustomAttribute<CodabixEntityIdentifierAttribute>();
            this.operationAccessAttribute = this.target.GetCustomAttribute<CodabixEntityOperationAccessAttribute>();
            this.readAccessAttribute = this.target.GetCustomAttribute<CodabixEntityReadAccessAttribute>();
            this.resourcesAttribute = this.target.GetCustomAttribute<CodabixEntityResourcesAttribute>();
            this.writeAccessAttribute = this.target.GetCustomAttribute<CodabixEntityWriteAccessAttribute>();
        }
        #endregion
    }
}
