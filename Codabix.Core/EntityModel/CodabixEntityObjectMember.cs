/*
 * Wraps a nested entity object (the instance) as a member of an owning entity object and keeps
 * that instance tied to the member's lifecycle. Setting Instance unbinds and detaches the old
 * object, raises InstanceChanged, then parents the new object to Owner and binds it if the
 * member's binding is active. The Entity* and HasEntity* overrides take node metadata from the
 * instance's own members when it has them and otherwise fall back to the base class. State, init,
 * load, save and delete go to the instance as well as to the base class. The nested binding does
 * the same for bind, unbind, suspend and resume.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Lorvirix;

namespace Codabix.EntityModel
{
    public partial class CodabixEntityObjectMember : CodabixEntityMember, ICodabixEntityObjectMember
    {
        #region Fields

        /// <summary>
        /// The wrapped object; while it is set, its Parent is kept equal to this member's Owner.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixEntityObject instance;

        /// <summary>
        /// The same schema passed to the base constructor, kept here under its narrower
        /// object-member type.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Schema.ICodabixEntityObjectMemberSchema schema;

        #endregion

        #region Events

        /// <summary>
        /// Raised after the field holds the new instance but before that instance is parented or
        /// bound, so handlers see it still detached.
        /// </summary>
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public event EventHandler<ICodabixEntityObjectMember, InstanceChangedEventArgs> InstanceChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Always null, so ResetInstance clears the member and the old instance is unbound and
        /// detached by the Instance setter.
        /// </summary>
        public ICodabixEntityObject DefaultInstance { get => null; }        

        public ICodabixEntityObject Instance
        {
            get
            {
                return instance;
            }
            set
            {
                // Uses object.Equals, so a new reference equal to the current instance changes
                // nothing and raises no event.
                if (!object.Equals(instance, value))
                {
                    if (instance != null)
                    {
                        // The old instance is unbound and its Parent cleared before the field
                        // changes, so it does not stay attached to this member's node.
                        instance.Binding.Unbind();
                        instance.Parent = null;
                    }

                    var oldInstance = instance;
                    instance = value;
                    // OnInstanceChanged sets State to Modified, and the State setter forwards to
                    // the field, so the new instance is also marked Modified unless initializing.
                    RaiseInstanceChanged(oldInstance, instance);

                    if (instance != null)
                    {
                        instance.Parent = Owner;

                        // The new instance is bound to the same service and node only when this
                        // member is already bound; otherwise ObjectMemberBinding.OnBound binds it
                        // later.
                        var binding = Binding;
                        if (binding.IsActive)
                            instance.Binding.Bind(binding.Service, binding.Node);
                    }
                }
            }
        }

        public override ICodabixEntityObject Owner
        { 
            get
            {
                return base.Owner;
            }
            set
            { 
                // The instance's Parent is cleared before base.Owner changes and reset to the new
                // owner afterwards, so it follows the owner.
                if (!ReferenceEquals(Owner, value))
                {
                    if (instance != null)
                        instance.Parent = null;

                    base.Owner = value; 

                    if (instance != null)
                        instance.Parent = value;
                }
            }
        }

        public Codabix.EntityModel.Schema.ICodabixEntityObjectMemberSchema Schema => schema;

        public override CodabixEntityState State 
        { 
            get
            {
                var state = base.State;
                // A base state other than InSync wins; when the member itself is InSync, the
                // instance's state is reported, so a modified nested object makes the member read
                // as changed. A null instance counts as InSync.
                if (state == CodabixEntityState.InSync)
                    state = instance?.State ?? CodabixEntityState.InSync;

                return state;
            }
            set
            {
                // The instance is set first, then the member, so both hold the same state.
                if (instance != null)
                    instance.State = value;
                base.State = value;
            }
        }
        
        /// <summary>
        /// Each of these overrides asks the instance only when it defines the matching node member,
        /// and passes the base value as the default to GetValue.
        /// </summary>
        protected override string EntityDescription => instance != null && instance.HasMember(CodabixNodeMember.NmDescription) ? instance.GetValue<string>(CodabixNodeMember.NmDescription, base.EntityDescription) : base.EntityDescription;

        /// <summary>
        /// DisplayName is read first, with the Name lookup, itself defaulting to the base value, as
        /// its default; this branch is taken if either member exists.
        /// </summary>
        protected override string EntityDisplayName => instance != null && (instance.HasMember(CodabixNodeMember.NmDisplayName) || instance.HasMember(CodabixNodeMember.NmName)) ? instance.GetValue<string>(CodabixNodeMember.NmDisplayName, instance.GetValue<string>(CodabixNodeMember.NmName, base.EntityDisplayName)) : base.EntityDisplayName;

        protected override int? EntityHistoryInterval => instance != null && instance.HasMember(CodabixNodeMember.NmHistoryInterval) ? instance.GetValue<int?>(CodabixNodeMember.NmHistoryInterval, base.EntityHistoryInterval) : base.EntityHistoryInterval;

        protected override CodabixNodeHistoryOptions EntityHistoryOptions => instance != null && instance.HasMember(CodabixNodeMember.NmHistoryOptions) ? instance.GetValue<CodabixNodeHistoryOptions>(CodabixNodeMember.NmHistoryOptions, base.EntityHistoryOptions) : base.EntityHistoryOptions;

        protected override double? EntityHistoryResolution => instance != null && instance.HasMember(CodabixNodeMember.NmHistoryResolution) ? instance.GetValue<double?>(CodabixNodeMember.NmHistoryResolution, base.EntityHistoryResolution) : base.EntityHistoryResolution;

        protected override string EntityName => instance != null && instance.HasMember(CodabixNodeMember.NmName) ? instance.GetValue<string>(CodabixNodeMember.NmName, base.EntityName) : base.EntityName;

        protected override CodabixNodeOperationAccess EntityOperationAccess => instance != null && instance.HasMember(CodabixNodeMember.NmAccessOperation) ? instance.GetValue<CodabixNodeOperationAccess>(CodabixNodeMember.NmAccessOperation, base.EntityOperationAccess) : base.EntityOperationAccess;

        protected override object EntityPath => instance != null && instance.HasMember(CodabixNodeMember.NmPath) ? instance.GetValue<object>(CodabixNodeMember.NmPath, base.EntityPath) : base.EntityPath;

        protected override CodabixNodePropertyAccess EntityReadAccess => instance != null && instance.HasMember(CodabixNodeMember.NmAccessRead) ? instance.GetValue<CodabixNodePropertyAccess>(CodabixNodeMember.NmAccessRead, base.EntityReadAccess) : base.EntityReadAccess;

        protected override CodabixEntityType EntityType
        {
            get
            {
                if (instance == null)
                    return base.EntityType;
                // Node, path and value type are overridden one at a time: an instance that defines
                // only the value type keeps the base node and path types, and the three parts are
                // joined again by CodabixEntityType.GetType.
                var type = base.EntityType;
                var typeNode = type.NodeType;
                var typePath = type.PathType;
                var typeValue = type.ValueType;
                if (instance.HasMember(CodabixNodeMember.NmTypeNode))
                    typeNode = instance.GetValue(CodabixNodeMember.NmTypeNode, type.NodeType);
                if (instance.HasMember(CodabixNodeMember.NmTypePath))
                    typePath = instance.GetValue(CodabixNodeMember.NmTypePath, type.PathType);
                if (instance.HasMember(CodabixNodeMember.NmTypeValue))
                    typeValue = instance.GetValue(CodabixNodeMember.NmTypeValue, type.ValueType);
                return CodabixEntityType.GetType(typeNode, typePath, typeValue);
            }
        }

        protected override CodabixNodePropertyAccess EntityWriteAccess => instance != null && instance.HasMember(CodabixNodeMember.NmAccessWrite) ? instance.GetValue<CodabixNodePropertyAccess>(CodabixNodeMember.NmAccessWrite, base.EntityWriteAccess) : base.EntityWriteAccess;

        /// <summary>
        /// Each Has* override is true when the instance defines the matching member or the base
        /// already has the value; with no instance it returns the base result unchanged.
        /// </summary>
        protected override bool HasEntityDescription => instance == null ? base.HasEntityDescription : instance.HasMember(CodabixNodeMember.NmDescription) || base.HasEntityDescription;

        protected override bool HasEntityDisplayName => instance == null ? base.HasEntityDisplayName : instance.HasMember(CodabixNodeMember.NmDisplayName) || base.HasEntityDisplayName;

        protected override bool HasEntityHistoryInterval => instance == null ? base.HasEntityHistoryInterval : instance.HasMember(CodabixNodeMember.NmHistoryInterval) || base.HasEntityHistoryInterval;

        protected override bool HasEntityHistoryOptions => instance == null ? base.HasEntityHistoryOptions : instance.HasMember(CodabixNodeMember.NmHistoryOptions) || base.HasEntityHistoryOptions;

        protected override bool HasEntityHistoryResolution => instance == null ? base.HasEntityHistoryResolution : instance.HasMember(CodabixNodeMember.NmHistoryResolution) || base.HasEntityHistoryResolution;

        protected override bool HasEntityName => instance == null ? base.HasEntityName : instance.HasMember(CodabixNodeMember.NmName) || base.HasEntityName;

        protected override bool HasEntityOperationAccess => instance == null ? base.HasEntityOperationAccess : instance.HasMember(CodabixNodeMember.NmAccessOperation) || base.HasEntityOperationAccess;

        protected override bool HasEntityPath => instance == null ? base.HasEntityPath : instance.HasMember(CodabixNodeMember.NmPath) || base.HasEntityPath;

        protected override bool HasEntityPathType => instance == null ? base.HasEntityPathType : instance.HasMember(CodabixNodeMember.NmTypePath) || base.HasEntityPathType;

        protected override bool HasEntityReadAccess => instance == null ? base.HasEntityReadAccess : instance.HasMember(CodabixNodeMember.NmAccessRead) || base.HasEntityReadAccess;

        /// <summary>
        /// Only the node-type member is checked here; the path and value parts have their own Has*
        /// properties.
        /// </summary>
        protected override bool HasEntityType => instance == null ? base.HasEntityType : instance.HasMember(CodabixNodeMember.NmTypeNode) || base.HasEntityType;

        protected override bool HasEntityValueType => instance == null ? base.HasEntityValueType : instance.HasMember(CodabixNodeMember.NmTypeValue) || base.HasEntityValueType;

        protected override bool HasEntityWriteAccess => instance == null ? base.HasEntityWriteAccess : instance.HasMember(CodabixNodeMember.NmAccessWrite) || base.HasEntityWriteAccess;

        #endregion

        #region Constructors

        public CodabixEntityObjectMember(Schema.ICodabixEntityObjectMemberSchema schema, Guid identifier) : base(schema, identifier)
        {
            this.schema = schema;
        }

        #endregion

        #region Methods

        public void ResetInstance()
        {
            // Goes through the setter, so the old instance is unbound, detached and reported by
            // InstanceChanged.
            Instance = DefaultInstance;
        }

        public override string ToString()
        {
            // Gives the name, the type and the instance text, or "null" when no instance is set.
            return $"{EntityName} ({EntityType}): {instance?.ToString() ?? "null"}";
        }

        protected override void BeginInitCore()
        {
            // Base first and the instance after, the reverse of EndInitCore, so the instance's
            // initialization is nested inside the member's.
            base.BeginInitCore();

            instance?.BeginInit();
        }

        protected sealed override CodabixEntityBinding CreateBinding()
        {
            return new ObjectMemberBinding(this);
        }

        protected override void DeleteCore()
        {
            // The instance is deleted first, then this member's node through the bound service,
            // then the base cleanup runs.
            instance?.Delete();

            Binding.Service.DeleteNode(this);

            base.DeleteCore();
        }

        protected override void EndInitCore()
        {
            // The instance is ended before the base, closing the nesting opened in BeginInitCore.
            instance?.EndInit();

            base.EndInitCore();            
        }

        protected sealed override void LoadCore(CodabixEntityLoadSettings settings)
        {
            (instance as ICodabixEntity)?.Load(settings);

            // The instance loads before the member's own base load.
            base.LoadCore(settings);            
        }

        protected virtual void OnInstanceChanged(CodabixEntityObjectMember.InstanceChangedEventArgs e)
        {
            // Changes made during initialization do not mark the member Modified.
            if (!IsInitializing)
                State = CodabixEntityState.Modified;

            // The delegate is copied to a local before the null check, so a handler removed in
            // between does not cause a null call.
            EventHandler<ICodabixEntityObjectMember, InstanceChangedEventArgs> handler = InstanceChanged;
            if (handler != null)
                handler(this, e);
        }

        protected void RaiseInstanceChanged(ICodabixEntityObject oldInstance, ICodabixEntityObject newInstance)
        {
            OnInstanceChanged(new InstanceChangedEventArgs(oldInstance, newInstance));
        }

        protected sealed override void SaveCore(CodabixEntitySaveSettings settings)
        {
            // If we save an instance, we should never clear data lists and we always want to save history data!
            var instanceSettings = new CodabixEntitySaveSettings(settings)
            {
                Options = settings.Options & ~CodabixEntitySaveOptions.ClearDataList & ~CodabixEntitySaveOptions.IgnoreHistoryData
            };

            (instance as ICodabixEntity)?.Save(instanceSettings);            

            // The member itself is saved with the caller's settings unchanged; only the instance
            // gets the adjusted options.
            base.SaveCore(settings);            
        }

        #endregion

        private sealed partial class ObjectMemberBinding : CodabixEntityBinding
        {
            protected override void OnBound(EventArgs e)
            {
                // Bind, unbind, suspend and resume reach the instance's binding only when the
                // bound entity is a CodabixEntityObjectMember and has an instance; the base
                // handler always runs afterwards.
                if (this.TryGetEntity<CodabixEntityObjectMember>(out var entity))
                    entity.instance?.Binding?.Bind(Service, Node);

                base.OnBound(e);
            }

            protected override void OnUnbound(EventArgs e)
            {
                if (this.TryGetEntity<CodabixEntityObjectMember>(out var entity))
                    entity.instance?.Binding?.Unbind();

                base.OnUnbound(e);
            }

            protected override void ResumeCore(bool s)
            {
                if (this.TryGetEntity<CodabixEntityObjectMember>(out var entity))
                    entity.instance?.Binding?.Resume(s);

                base.ResumeCore(s);
            }

            protected override void SuspendCore(bool s)
            {
                if (this.TryGetEntity<CodabixEntityObjectMember>(out var entity))
                    entity.instance?.Binding?.Suspend(s);

                base.SuspendCore(s);
            }
        }

        public class InstanceChangedEventArgs : EventArgs
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private ICodabixEntityObject newInstance;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private ICodabixEntityObject oldInstance;

            #endregion

            #region Properties

            /// <summary>
            /// Both instances are exposed typed as object, not as ICodabixEntityObject.
            /// </summary>
            public object NewInstance => newInstance;

            public object OldInstance => oldInstance;

            #endregion

            #region Constructors

            public InstanceChangedEventArgs(ICodabixEntityObject oldInstance, ICodabixEntityObject newInstance)
            {
                this.oldInstance = oldInstance;
                this.newInstance = newInstance;
            }

            #endregion
        }
    }
}
