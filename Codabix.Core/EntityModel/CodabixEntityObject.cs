/*
 * Implements an entity object whose data lives in a collection of named members built from its
 * schema, and whose built-in entity properties (name, description, path, type, history settings)
 * are read from same-named members before falling back to the base entity. Every constructor runs
 * Initialize, which creates one member per single-quantity schema entry, seeds node-property
 * values, creates child objects and subscribes to member change events so they surface as
 * PropertyChanged. Typed access goes through GetValue/SetValue/ClearValue, which take the caller's
 * member name by default. Load, save, init and dispose walk the same member collection, with
 * object members handled only when the entity is a folder.
 */
using Codabix.EntityModel.Schema;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Lorvirix;

namespace Codabix.EntityModel
{
    public class CodabixEntityObject : CodabixEntity, ICodabixEntityObject
    {
        /// <summary>
        /// Runs Initialize like every other constructor, so the member collection exists before any
        /// property is read.
        /// </summary>
        protected CodabixEntityObject()
            :
            base()
        {
            Initialize();
        }


        /// <summary>
        /// Chains to the schema-and-identifier constructor, which runs Initialize.
        /// </summary>
        protected internal CodabixEntityObject(ICodabixEntityObjectSchema schema)
            :
            this(schema, Guid.Empty)
        {
        }


        protected CodabixEntityObject(Guid identifier)
            :
            base(identifier)
        {
            Initialize();
        }


        protected internal CodabixEntityObject(ICodabixEntityObjectSchema schema, Guid identifier)
            :
            base(schema, identifier)
        {
            Initialize();
        }


        /// <summary>
        /// Raised with a member's name when that member's value or instance changes, except while
        /// the entity is initializing.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        public event PropertyChangingEventHandler? PropertyChanging;


        /// <summary>
        /// Takes a snapshot of the members and keeps only object members whose Instance is
        /// non-null, returning an array, so later changes to the member collection do not affect a
        /// result already obtained.
        /// </summary>
        public virtual IEnumerable<ICodabixEntityObject> Children
        {
            get
            {
                return this.Members
                    .ToArray()
                    .Select(x => new
                    {
                        Member = x,
                        ObjectMember = x as ICodabixEntityObjectMember
                    })
                    .Where(x => x.ObjectMember != null)
                    .Select(x => new
                    {
                        x.Member,
                        ObjectMember = x.ObjectMember!,
                        ObjectEntity = x.ObjectMember!.Instance
                    })
                    .Where(x => x.ObjectEntity != null)
                    .Select(x => x.ObjectEntity!)
                    .ToArray();
            }
        }

        /// <summary>
        /// Uses the overridden EntityType, so a node-type member can decide whether this entity
        /// counts as a folder.
        /// </summary>
        public virtual Boolean IsFolder
        {
            get { return (this.EntityType.NodeType.IsFolderNode()); }
        }

        public CodabixEntityMemberCollection Members
        {
            get { return this.members; }
        }

        /// <summary>
        /// Plain storage; nothing in this class assigns it.
        /// </summary>
        public ICodabixEntityObject? Parent
        {
            get { return (this.parent); }
            set { this.parent = value; }
        }

        /// <summary>
        /// An entity whose base state is InSync still reports Modified when any member is not
        /// InSync; for example, base InSync with members [InSync, Modified] yields Modified, while
        /// a base state other than InSync is returned without scanning members.
        /// </summary>
        public override CodabixEntityState State
        {
            get
            {
                var state = base.State;

                if (state == CodabixEntityState.InSync)
                {
                    for (int i = 0, count = this.members.Count; i < count; i++)
                    {
                        if (this.GetState(this.members[i]) != CodabixEntityState.InSync)
                        {
                            state = CodabixEntityState.Modified;
                            break;
                        }
                    }
                }

                return (state);
            }
            set
            {
                // The setter pushes the new state only to node-property members, then to the base,
                // so non-node members keep their own state.
                for (int i = 0, count = this.members.Count; i < count; i++)
                {
                    var member = this.members[i];

                    if (member.IsNodeProperty)
                    {
                        member.State = value;
                    }
                }

                base.State = value;
            }
        }

        protected override String EntityDescription
        {
            // Each Entity* override below returns the same-named member's value when the member
            // exists and holds a non-null value, and the base entity's value otherwise.
            get { return (GetValue(nameof(EntityDescription), base.EntityDescription)); }
        }

        protected override String EntityDisplayName
        {
            // Tries an EntityDisplayName member first, then an EntityName member, and only then
            // the base display name.
            get { return (GetValue(nameof(EntityDisplayName), GetValue(nameof(EntityName), base.EntityDisplayName))); }
        }

        protected override Int32? EntityHistoryInterval
        {
            get { return (GetValue(nameof(EntityHistoryInterval), base.EntityHistoryInterval)); }
        }

        protected override CodabixNodeHistoryOptions EntityHistoryOptions
        {
            get { return (GetValue(nameof(EntityHistoryOptions), base.EntityHistoryOptions)); }
        }

        protected override Double? EntityHistoryResolution
        {
            get { return (GetValue(nameof(EntityHistoryResolution), base.EntityHistoryResolution)); }
        }

        protected override String EntityName
        {
            get { return (GetValue(nameof(EntityName), base.EntityName)); }
        }

        protected override object EntityPath
        {
            get { return (GetValue(nameof(EntityPath), base.EntityPath)); }
        }

        protected override CodabixEntityType EntityType
        {
            get
            {
                // Each of the three components falls back separately to the base type's component,
                // so a member may override the node type while path and value types stay as the
                // base has them.
                var nodeType = this.GetValue(nameof(EntityType), base.EntityType.NodeType);
                var pathType = this.GetValue(nameof(EntityPathType), base.EntityType.PathType);
                var valueType = this.GetValue(nameof(EntityValueType), base.EntityType.ValueType);

                return (CodabixEntityType.GetType(nodeType, pathType, valueType));
            }
        }

        /// <summary>
        /// Each Has* override below reports true when a same-named member exists or the base
        /// already has the property.
        /// </summary>
        protected override Boolean HasEntityDescription
        {
            get
            {
                return (this.HasMember(nameof(EntityDescription)) || base.HasEntityDescription);
            }
        }

        protected override Boolean HasEntityDisplayName
        {
            get
            {
                return (this.HasMember(nameof(EntityDisplayName)) || base.HasEntityDisplayName);
            }
        }

        protected override Boolean HasEntityHistoryInterval
        {
            get
            {
                return (this.HasMember(nameof(EntityHistoryInterval)) || base.HasEntityHistoryInterval);
            }
        }

        protected override Boolean HasEntityHistoryOptions
        {
            get
            {
                return (this.HasMember(nameof(EntityHistoryOptions)) || base.HasEntityHistoryOptions);
            }
        }

        protected override Boolean HasEntityHistoryResolution
        {
            get
            {
                return (this.HasMember(nameof(EntityHistoryResolution)) || base.HasEntityHistoryResolution);
            }
        }

        protected override Boolean HasEntityName
        {
            get
            {
                // Unlike the other Has* checks this one is exclusive: with a Name key type only
                // the base is asked, with any other key type only the presence of an EntityName
                // member counts.
                return (this.schema.KeyType == CodabixEntityKeyType.Name ? base.HasEntityName : this.HasMember(nameof(EntityName)));
            }
        }

        protected override Boolean HasEntityOperationAccess
        {
            get
            {
                return (this.HasMember(nameof(EntityOperationAccess)) || base.HasEntityOperationAccess);
            }
        }

        protected override Boolean HasEntityPath
        {
            get
            {
                return (this.HasMember(nameof(EntityPath)) || base.HasEntityPath);
            }
        }

        protected override Boolean HasEntityPathType
        {
            get
            {
                return (this.HasMember(nameof(EntityPathType)) || base.HasEntityPathType);
            }
        }

        protected override Boolean HasEntityReadAccess
        {
            get
            {
                return (this.HasMember(nameof(EntityReadAccess)) || base.HasEntityReadAccess);
            }
        }

        protected override Boolean HasEntityType
        {
            get
            {
                return (this.HasMember(nameof(EntityType)) || base.HasEntityType);
            }
        }

        protected override Boolean HasEntityValueType
        {
            get
            {
                return (this.HasMember(nameof(EntityValueType)) || base.HasEntityValueType);
            }
        }

        protected override Boolean HasEntityWriteAccess
        {
            get
            {
                return (this.HasMember(nameof(EntityWriteAccess)) || base.HasEntityWriteAccess);
            }
        }

        protected Boolean IsDisposed
        {
            get { return (this.isDisposed); }
        }


        /// <summary>
        /// A value member is reset and an object member has its instance reset; a missing member or
        /// one of any other kind is left alone.
        /// </summary>
        public void ClearValue([CallerMemberName] String memberName = "")
        {
            var member = this.GetMember(memberName);

            if (member != null)
            {
                if (member is ICodabixEntityValueMember memberValueMember)
                {
                    memberValueMember.ResetValue();
                }
                else if (member is ICodabixEntityObjectMember memberObjectMember)
                {
                    memberObjectMember.ResetInstance();
                }
            }
        }

        /// <summary>
        /// Marks the entity disposed only after member disposal has run.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);

            this.isDisposed = true;
        }

        /// <summary>
        /// Object members return their Instance cast to T; value members return the stored value,
        /// converted when needed; a missing member, a null value or a member of another kind
        /// returns defaultValue.
        /// </summary>
        public T? GetValue<T>([CallerMemberName] String memberName = "", T? defaultValue = default(T))
        {
            var member = this.GetMember(memberName);

            if (member == null)
            {
                return defaultValue;
            }

            if (member is ICodabixEntityObjectMember memberObjectMember)
            {
                return ((T?)(Object?)memberObjectMember.Instance);
            }
            else if (member is ICodabixEntityValueMember memberValueMember)
            {
                var memberValue = memberValueMember.Value;

                if (memberValue == null)
                {
                    return (defaultValue);
                }

                var memberType = typeof(T);

                // Conversion is tried when T is Object or the stored value is not already a T; a
                // non-null defaultValue's runtime type then replaces T as the target.
                if (memberType == typeof(Object) || !(memberValue is T))
                {
                    if (defaultValue != null)
                    {
                        memberType = defaultValue.GetType();
                    }

                    // Unwraps Nullable targets: for T = Int32? with a stored Int64 of 5, the
                    // target becomes Int32 and Convert.ChangeType yields 5.
                    memberType = (Nullable.GetUnderlyingType(memberType) ?? memberType);

                    // Enum targets accept a stored name via Enum.Parse or any stored non-class
                    // value, such as an integer, via Enum.ToObject; other class values fall
                    // through to the checks below.
                    if (memberType.IsEnum)
                    {
                        if (memberValue is String memberString)
                        {
                            return ((T)Enum.Parse(memberType, memberString));
                        }
                        else if (!memberValue.GetType().IsClass)
                        {
                            return ((T)Enum.ToObject(memberType, memberValue));
                        }
                    }

                    // Blobs convert to Byte[] and blob arrays to Byte[][], one array per blob in
                    // the same order.
                    if (memberValue is CodabixBlob memberBlob && memberType == typeof(Byte[]))
                    {
                        return ((T)(Object)memberBlob.ToArray());
                    }
                    else if (memberValue is CodabixArray<CodabixBlob> memberBlobs && memberType == typeof(Byte[][]))
                    {
                        var result = new Byte[memberBlobs.Count][];

                        for (var i = 0; i < memberBlobs.Count; i++)
                        {
                            result[i] = memberBlobs[i].ToArray();
                        }

                        return ((T)(Object)result);
                    }
                    else
                    {
                        // Any other conversion uses the invariant culture, so the result does not
                        // depend on the current thread's culture settings.
                        return ((T?)Convert.ChangeType(memberValue, memberType, CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    // The stored value is already a T, so it is cast without conversion.
                    return ((T)memberValue);
                }
            }

            return (defaultValue);
        }

        /// <summary>
        /// Looks up the exact member name first and only then tries the fallback below.
        /// </summary>
        public ICodabixEntityMember? GetMember([CallerMemberName] String name = "")
        {
            if (this.members.Contains(name))
            {
                return (this.members[name]);
            }

            // A member renamed by its attribute (Name = "None Policy") is asked for by its property's name (CallerMemberName).
            return this.members.FirstOrDefault(member => (member.Schema as ICodabixEntityReflectionSchema)?.Target is System.Reflection.MemberInfo target && target.Name == name);
        }

        /// <summary>
        /// Returns a copy, so callers can iterate while members change.
        /// </summary>
        public ICodabixEntityMember[] GetMembers()
        {
            return (this.members.ToArray());
        }

        /// <summary>
        /// Checks exact member names only, without the reflection-name fallback GetMember uses.
        /// </summary>
        public Boolean HasMember([CallerMemberName] String memberName = "")
        {
            return (this.members.Contains(memberName));
        }

        public Boolean HasValue([CallerMemberName] String memberName = "")
        {
            return true;
        }

        /// <summary>
        /// True only when the member exists and its state is Modified.
        /// </summary>
        public Boolean HasValueChanged([CallerMemberName] String memberName = "")
        {
            var member = this.GetMember(memberName);

            if (member != null)
            {
                return (member.State == CodabixEntityState.Modified);
            }

            return (false);
        }

        /// <summary>
        /// An object member receives the value as ICodabixEntityObject, so a value of another type
        /// sets its instance to null; a missing member is ignored.
        /// </summary>
        public void SetValue<T>([CallerMemberName] String memberName = "", T value = default(T)!)
        {
            var member = this.GetMember(memberName);

            if (member != null)
            {
                if (member is ICodabixEntityObjectMember memberObjectMember)
                {
                    memberObjectMember.Instance = (value as ICodabixEntityObject);
                }
                else if (member is ICodabixEntityValueMember memberValueMember)
                {
                    memberValueMember.Value = value;
                }
            }
        }


        /// <summary>
        /// The base enters initialization before the members; EndInitCore reverses this order so
        /// the two nest.
        /// </summary>
        protected override void BeginInitCore()
        {
            base.BeginInitCore();

            for (int i = 0, count = this.members.Count; i < count; i++)
            {
                this.members[i].BeginInit();
            }
        }

        /// <summary>
        /// Every binding for this entity is a CodabixEntityObjectBinding.
        /// </summary>
        protected override CodabixEntityBinding CreateBinding()
        {
            return (new CodabixEntityObjectBinding(this));
        }

        /// <summary>
        /// Returns null when no member with this name exists or the member is not an object member.
        /// </summary>
        protected ICodabixEntityObject? CreateChild(String memberName)
        {
            var objectMember = (this.GetMember(memberName) as ICodabixEntityObjectMember);

            if (objectMember != null)
            {
                return (this.CreateChild(objectMember));
            }

            return (null);
        }

        /// <summary>
        /// Builds the child from the member schema's own schema; a null member or schema, or an
        /// entity that is not an ICodabixEntityObject, yields null.
        /// </summary>
        protected virtual ICodabixEntityObject? CreateChild(ICodabixEntityObjectMember member)
        {
            return (member?.Schema?.Schema?.CreateEntity() as ICodabixEntityObject);
        }

        /// <summary>
        /// The node is deleted through the binding's service before the base deletion runs.
        /// </summary>
        protected override void DeleteCore()
        {
            this.Binding.Service.DeleteNode(this);

            base.DeleteCore();
        }

        /// <summary>
        /// Only method members and the instances held by object members are disposed; value members
        /// need no disposal here.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                for (int i = 0, count = this.members.Count; i < count; i++)
                {
                    var member = this.members[i];

                    if (member is CodabixEntityMethodMember memberMethodMember)
                    {
                        memberMethodMember.Dispose();
                    }
                    else if (member is CodabixEntityObjectMember memberObjectMember)
                    {
                        memberObjectMember.Instance?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Members finish initialization before the base, mirroring BeginInitCore.
        /// </summary>
        protected override void EndInitCore()
        {
            for (int i = 0, count = this.members.Count; i < count; i++)
            {
                this.members[i].EndInit();
            }

            base.EndInitCore();
        }

        /// <summary>
        /// The schema is derived from the runtime type, so each subclass gets the schema of its own
        /// members.
        /// </summary>
        protected override ICodabixEntitySchema? GetSchema()
        {
            return (CodabixEntityObjectTypeSchema.Of(this.GetType()));
        }

        /// <summary>
        /// Used by the State getter for every member; subclasses can override it to change how a
        /// member's state is judged.
        /// </summary>
        protected virtual CodabixEntityState GetState(ICodabixEntityMember member)
        {
            return (member.State);
        }

        /// <summary>
        /// On a detached node the members are skipped but the base load still runs.
        /// </summary>
        protected override void LoadCore(CodabixEntityLoadSettings settings)
        {
            if (!this.Binding.Node.IsDetached)
            {
                // Node-property members are always loaded; other members only when Recursive is
                // set. Both use the original settings when present.
                var loadRecursive = settings.IsEnabled(CodabixEntityLoadOptions.Recursive);
                var loadSettings = (settings.Original ?? settings);
                var childSettings = loadSettings;

                for (int i = 0, count = this.members.Count; i < count; i++)
                {
                    var member = this.members[i];

                    if (member.IsNodeProperty)
                    {
                        this.LoadCore(childSettings, member);
                    }
                    else if (loadRecursive)
                    {
                        this.LoadCore(loadSettings, member);
                    }
                }
            }

            base.LoadCore(settings);
        }

        /// <summary>
        /// Object members load only when this entity is a folder; every other member kind always
        /// loads.
        /// </summary>
        protected virtual void LoadCore(CodabixEntityLoadSettings settings, ICodabixEntityMember member)
        {
            if (!(member is ICodabixEntityObjectMember) || this.IsFolder)
            {
                member.Load(settings);
            }
        }

        /// <summary>
        /// Change notifications are dropped while initializing; the handler is copied to a local so
        /// an unsubscribe between the null check and the call cannot leave it null.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.IsInitializing)
            {
                return;
            }

            var propertyChanged = this.PropertyChanged;

            if (propertyChanged == null)
            {
                return;
            }

            propertyChanged.Invoke(this, e);
        }

        protected virtual void OnPropertyChanging(PropertyChangingEventArgs e)
        {
            if (this.IsInitializing)
            {
                return;
            }

            var propertyChanging = this.PropertyChanging;

            if (propertyChanging == null)
            {
                return;
            }

            propertyChanging.Invoke(this, e);
        }

        /// <summary>
        /// Rejects a null or empty name before building the event arguments.
        /// </summary>
        protected void RaisePropertyChanged(String propertyName)
        {
            Guard.DenyNullOrEmpty(propertyName, nameof(propertyName));

            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanging(String propertyName)
        {
            Guard.DenyNullOrEmpty(propertyName, nameof(propertyName));

            this.OnPropertyChanging(new PropertyChangingEventArgs(propertyName));
        }

        /// <summary>
        /// On a detached node the members are skipped but the base save still runs.
        /// </summary>
        protected override void SaveCore(CodabixEntitySaveSettings settings)
        {
            if (!this.Binding.Node.IsDetached)
            {
                var saveRecursive = settings.IsEnabled(CodabixEntitySaveOptions.Recursive);
                var saveSettings = (settings.Original ?? settings);
                // Node-property members get a copy of the settings with Load and Backup cleared,
                // while non-node members saved recursively get the original settings unchanged.
                var childSettings = new CodabixEntitySaveSettings(saveSettings);

                childSettings.Options &= ~(CodabixEntitySaveOptions.Load | CodabixEntitySaveOptions.Backup);

                for (int i = 0, count = this.members.Count; i < count; i++)
                {
                    var member = this.members[i];

                    if (member.IsNodeProperty)
                    {
                        this.SaveCore(childSettings, member);
                    }
                    else if (saveRecursive)
                    {
                        this.SaveCore(saveSettings, member);
                    }
                }
            }

            base.SaveCore(settings);
        }

        /// <summary>
        /// Object members save only when this entity is a folder, matching the load rule.
        /// </summary>
        protected virtual void SaveCore(CodabixEntitySaveSettings settings, ICodabixEntityMember member)
        {
            if (!(member is ICodabixEntityObjectMember) || this.IsFolder)
            {
                member.Save(settings);
            }
        }


        /// <summary>
        /// Handles both ValueChanged and InstanceChanged of members, forwarding the member's name
        /// as the changed property.
        /// </summary>
        private void EntityObject_PropertyChanged(ICodabixEntityMember sender, EventArgs e)
        {
            this.RaisePropertyChanged(sender.Name);
        }

        /// <summary>
        /// Caches the base schema cast to the object schema; the cast throws if the schema is not
        /// an object schema, and later code such as HasEntityName relies on this field.
        /// </summary>
        private void Initialize()
        {
            this.schema = (ICodabixEntityObjectSchema)this.Schema;

            this.members = new CodabixEntityMemberCollection(this);

            foreach (var memberSchema in this.schema.GetMembers())
            {
                var memberName = memberSchema.Name;

                // Only single-quantity members are created here, each once; a name already in the
                // collection is skipped.
                if (!this.members.Contains(memberName) && memberSchema.Quantity == CodabixEntityMemberQuantity.Once)
                {
                    var memberEntity = (memberSchema.CreateEntity() as ICodabixEntityMember);

                    if (memberEntity != null)
                    {
                        // BeginInit and EndInit bracket owner assignment, child creation, value
                        // seeding and event hookup for each member.
                        memberEntity.BeginInit();
                        memberEntity.Owner = this;

                        if (memberEntity is ICodabixEntityObjectMember memberObjectEntity)
                        {
                            // The child instance is created before the InstanceChanged handler is
                            // attached.
                            memberObjectEntity.Instance = this.CreateChild(memberObjectEntity);
                            memberObjectEntity.InstanceChanged += EntityObject_PropertyChanged;
                        }
                        else if (memberEntity is ICodabixEntityValueMember memberValueEntity)
                        {
                            if (memberValueEntity.IsNodeProperty)
                            {
                                var memberValue = memberValueEntity.Value;

                                // Node-property values for name, display name, description and
                                // path are seeded from the entity's current property, keeping the
                                // member's own value when that property is null.
                                if (memberName == nameof(EntityName))
                                {
                                    memberValue = (this.EntityName ?? memberValue);
                                }
                                else if (memberName == nameof(EntityDisplayName))
                                {
                                    memberValue = (this.EntityDisplayName ?? memberValue);
                                }
                                else if (memberName == nameof(EntityDescription))
                                {
                                    memberValue = (this.EntityDescription ?? memberValue);
                                }
                                else if (memberName == nameof(EntityPath))
                                {
                                    memberValue = (this.EntityPath ?? memberValue);
                                }

                                memberValueEntity.Value = memberValue;
                            }

                            // Every value member, node property or not, forwards its changes as
                            // PropertyChanged.
                            memberValueEntity.ValueChanged += EntityObject_PropertyChanged;
                        }

                        memberEntity.EndInit();
                    }
                }
            }
        }

        /// <summary>
        /// Set by Dispose after the member cleanup; exposed through IsDisposed.
        /// </summary>
        [NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean isDisposed;

        /// <summary>
        /// Created by Initialize and used by nearly every member of this class.
        /// </summary>
        [NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityMemberCollection? members;

        [NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixEntityObject? parent;

        /// <summary>
        /// Set once in Initialize from the base schema.
        /// </summary>
        [NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixEntityObjectSchema? schema;
    }
}
