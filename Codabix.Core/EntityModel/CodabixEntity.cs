/*
 * Keeps an entity in step with a node held by a node service; each entity has a schema, an
 * identifier and a binding to its node that is created on first use. Delete, Load and Save run
 * their virtual core step under the service's write or read lock, inside a BeginInit/EndInit pair.
 * That pair suspends the binding on the outermost call and resumes it when the nesting count drops
 * back to zero. Save uses its options and the State property to decide whether to act, asks the
 * service for the matching node, rebinds when a different node comes back, and commits a
 * transaction. State compares the values this entity declares with the bound node's current
 * structure, and a thread-static slot lets Activate pass an identifier to a parameterless
 * constructor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Codabix.EntityModel.Schema;

namespace Codabix.EntityModel
{
    /// <summary>
    /// Derived types supply the binding through CreateBinding and can replace any declared node
    /// value by overriding the protected Entity* and HasEntity* members. The explicit
    /// ICodabixEntityNode members at the end of the class forward to those overridable members.
    /// </summary>
    public abstract class CodabixEntity : ICodabixEntity, ISupportInitialize, ICodabixEntityNode
    {
        #region Declarations

        /// <summary>
        /// Filled on the first read of Binding through the abstract CreateBinding; no constructor
        /// here touches it, so the base constructor builds no binding.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityBinding _binding = null;

        /// <summary>
        /// Assigned only by SetIdentifier, which every constructor calls, and never left as
        /// Guid.Empty there because the last fallback is a new Guid.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid _identifier = Guid.Empty;

        /// <summary>
        /// Nesting depth of BeginInit calls; EndInitCore resumes the binding only when this drops
        /// back to zero.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _initializationCounter = 0;

        /// <summary>
        /// True from the outermost BeginInit until the matching last EndInit. It gates both the
        /// single Suspend and the decrement, so an EndInit without a prior BeginInit is ignored.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _initializationPending = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixEntitySchema _schema;

        /// <summary>
        /// Raw state as last stored by the setter or a core method; while the entity is bound, the
        /// State getter may report InSync or Modified instead.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityState _state;

        #endregion

        #region Constructor

        /// <summary>
        /// For derived types with parameterless constructors. The identifier comes from a pending
        /// Activate call on this thread, or is Guid.Empty outside one, in which case SetIdentifier
        /// falls back to the schema's identifier or a new Guid.
        /// </summary>
        protected CodabixEntity()
            : this(TakeActivationIdentifier())
        {
        }

        protected CodabixEntity(Guid identifier)
        {
            // GetSchema is virtual and runs before any derived constructor body. The base
            // implementation returns _schema, which is still null here, so without an override the
            // entity gets the shared null schema instance.
            _schema = GetSchema() ?? CodabixEntityNullSchema.Instance;

            SetIdentifier(identifier);
        }

        protected CodabixEntity(ICodabixEntitySchema schema, Guid identifier)
        {
            Lorvirix.Guard.DenyNull(schema, nameof(schema), false);

            // The schema is used as passed, without going through GetSchema.
            _schema = schema;

            SetIdentifier(identifier);
        }

        #endregion

        #region Variables

        /// <summary>
        /// Read and write of the node value, reading history values and execution.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly CodabixNodeOperationAccess DefaultOperationAccess = CodabixNodeOperationAccess.ReadNodeValue |
                                                                                     CodabixNodeOperationAccess.WriteNodeValue |
                                                                                     CodabixNodeOperationAccess.ReadNodeHistoryValues |
                                                                                     CodabixNodeOperationAccess.Execute;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly CodabixNodePropertyAccess DefaultPropertyAccess = CodabixNodePropertyAccess.Full;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly CodabixNodePropertyAccess EmptyPropertyAccess = default(CodabixNodePropertyAccess);

        // The access a schema grants when nothing is declared (see CodabixEntitySchema): the default operations,
        // all properties readable, no property writable.
        internal static readonly CodabixNodeOperationAccess NoOperationAccess = DefaultOperationAccess;

        internal static readonly CodabixNodePropertyAccess NoReadAccess = DefaultPropertyAccess;

        internal static readonly CodabixNodePropertyAccess NoWriteAccess = EmptyPropertyAccess;

        #endregion

        #region Properties

        #region Public

        /// <summary>
        /// Every member of this class reaches the binding through this property, so the first
        /// caller, whichever it is, triggers CreateBinding.
        /// </summary>
        public CodabixEntityBinding Binding => _binding ??= CreateBinding();

        public Guid Identifier => _identifier;

        public ICodabixEntitySchema Schema => _schema;

        public virtual CodabixEntityState State
        {
            get
            {
                // Starts from the stored value. For an unbound entity that value is returned
                // unchanged, including the default value.
                var state = _state;

                CodabixEntityBinding binding = Binding;

                if (binding.IsBound)
                {
                    // Treat an undefined state as synchronized...
                    if (state == default(CodabixEntityState))
                    {
                        state = CodabixEntityState.InSync;
                    }

                    // Check for modifications...
                    if (state == CodabixEntityState.InSync &&
                        binding.Source != CodabixEntityBindingSource.Parent)
                    {
                        // Reached only for a stored InSync (or default) state and a binding whose
                        // source is not Parent; any other stored state is reported as is. Only the
                        // node's structure is read under the service's read lock, and the entity's
                        // own structure is built after that lock is released.
                        CodabixNodeStructure oldStructure = null;

                        using (binding.Service.LockRead())
                        {
                            oldStructure = CodabixNodeStructure.Of(binding.Node);
                        }

                        CodabixNodeStructure newStructure = CodabixNodeStructure.Of(this);

                        // ...on history values?
                        if (newStructure.HistoryIntervalIsSet)
                        {
                            // Each check looks only at values this entity declares. A declared
                            // value counts as modified when the node lacks it or holds a different
                            // one, and values the entity leaves unset are never compared. For
                            // example, an entity declaring Name "Pump" bound to a node named
                            // "Valve" reports Modified, while an entity that declares no history
                            // interval ignores the node's interval. The first difference found
                            // returns at once.
                            if (oldStructure.HistoryIntervalIsSet != newStructure.HistoryIntervalIsSet || oldStructure.HistoryInterval != newStructure.HistoryInterval)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.HistoryOptionsIsSet)
                        {
                            if (oldStructure.HistoryOptionsIsSet != newStructure.HistoryOptionsIsSet || oldStructure.HistoryOptions != newStructure.HistoryOptions)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.HistoryResolutionIsSet)
                        {
                            if (oldStructure.HistoryResolutionIsSet != newStructure.HistoryResolutionIsSet || oldStructure.HistoryResolution != newStructure.HistoryResolution)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.MaxHistoryValuesIsSet)
                        {
                            if (oldStructure.MaxHistoryValuesIsSet != newStructure.MaxHistoryValuesIsSet || oldStructure.MaxHistoryValues != newStructure.MaxHistoryValues)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.MaxHistoryAgeIsSet)
                        {
                            if (oldStructure.MaxHistoryAgeIsSet != newStructure.MaxHistoryAgeIsSet || oldStructure.MaxHistoryAge != newStructure.MaxHistoryAge)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }

                        // ...on node values?
                        if (newStructure.NameIsSet)
                        {
                            if (oldStructure.NameIsSet != newStructure.NameIsSet || oldStructure.Name != newStructure.Name)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.DisplayNameIsSet)
                        {
                            if (oldStructure.DisplayNameIsSet != newStructure.DisplayNameIsSet || oldStructure.DisplayName != newStructure.DisplayName)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.DescriptionIsSet)
                        {
                            if (oldStructure.DescriptionIsSet != newStructure.DescriptionIsSet || oldStructure.Description != newStructure.Description)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.TypeIsSet)
                        {
                            if (oldStructure.TypeIsSet != newStructure.TypeIsSet || oldStructure.Type != newStructure.Type)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.PathIsSet)
                        {
                            // Path is the one value compared through
                            // CodabixNodeValue.AreCoreNodeValuesEqual rather than the != operator.
                            if (oldStructure.PathIsSet != newStructure.PathIsSet || !CodabixNodeValue.AreCoreNodeValuesEqual(oldStructure.Path, newStructure.Path))
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.PathTypeIsSet)
                        {
                            if (oldStructure.PathTypeIsSet != newStructure.PathTypeIsSet || oldStructure.PathType != newStructure.PathType)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.ValueTypeIsSet)
                        {
                            if (oldStructure.ValueTypeIsSet != newStructure.ValueTypeIsSet || oldStructure.ValueType != newStructure.ValueType)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }

                        // ...on access levels?
                        if (newStructure.OperationAccessIsSet)
                        {
                            if (oldStructure.OperationAccessIsSet != newStructure.OperationAccessIsSet || oldStructure.OperationAccess != newStructure.OperationAccess)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.ReadPropertyAccessIsSet)
                        {
                            if (oldStructure.ReadPropertyAccessIsSet != newStructure.ReadPropertyAccessIsSet || oldStructure.ReadPropertyAccess != newStructure.ReadPropertyAccess)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                        if (newStructure.WritePropertyAccessIsSet)
                        {
                            if (oldStructure.WritePropertyAccessIsSet != newStructure.WritePropertyAccessIsSet || oldStructure.WritePropertyAccess != newStructure.WritePropertyAccess)
                            {
                                return CodabixEntityState.Modified;
                            }
                        }
                    }
                }

                // Reached when unbound, when the comparison was skipped, or when every declared
                // value matches the node; in that last case a default state comes back as InSync.
                return state;
            }

            // Stores the value as is. While bound, a stored InSync or default value can still read
            // back as Modified, and the default value otherwise reads back as InSync.
            set => _state = value;
        }

        #endregion Public

        #region Protected

        protected virtual string EntityDescription => _schema.Description;

        protected virtual string EntityDisplayName => _schema.DisplayName;

        protected virtual int? EntityHistoryInterval => _schema.HistoryInterval;

        protected virtual CodabixNodeHistoryOptions EntityHistoryOptions => _schema.HistoryOptions;

        protected virtual double? EntityHistoryResolution => _schema.HistoryResolution;

        protected Guid EntityIdentifier
        {
            get
            {
                // The schema's identifier takes precedence; _identifier is used only when the
                // schema has none. For example, a schema identifier S with an entity activated as
                // A yields S here, although Identifier returns A.
                Guid entityIdentifier = _schema.Identifier;

                if (entityIdentifier == Guid.Empty)
                {
                    entityIdentifier = _identifier;
                }

                return entityIdentifier;
            }
        }

        protected virtual string EntityName => _schema.Name;

        protected virtual CodabixNodeOperationAccess EntityOperationAccess => _schema.OperationAccess;

        /// <summary>
        /// The base entity declares no path, and HasEntityPath likewise returns false.
        /// </summary>
        protected virtual object EntityPath => null;

        /// <summary>
        /// Path and value types come from EntityType, so overriding EntityType changes them too.
        /// HasEntityPathType and HasEntityValueType, however, read the schema's type directly.
        /// </summary>
        protected virtual CodabixType EntityPathType => EntityType.PathType;

        protected virtual CodabixNodePropertyAccess EntityReadAccess => _schema.ReadAccess;

        protected virtual CodabixEntityType EntityType => _schema.Type;

        protected virtual CodabixType EntityValueType => EntityType.ValueType;

        protected virtual CodabixNodePropertyAccess EntityWriteAccess => _schema.WriteAccess;


        protected virtual bool HasEntityDescription => _schema.HasDescription;

        protected virtual bool HasEntityDisplayName => _schema.HasDisplayName;

        protected virtual bool HasEntityHistoryInterval => _schema.HasHistoryInterval;

        protected virtual bool HasEntityHistoryOptions => _schema.HasHistoryOptions;

        protected virtual bool HasEntityHistoryResolution => _schema.HasHistoryResolution;

        protected virtual bool HasEntityName => _schema.HasName;

        protected virtual bool HasEntityOperationAccess => _schema.HasOperationAccess;

        protected virtual bool HasEntityPath => false;

        protected virtual bool HasEntityPathType => _schema.Type.PathType != null;

        protected virtual bool HasEntityReadAccess => _schema.HasReadAccess;

        protected virtual bool HasEntityType => _schema.Type != null;

        protected virtual bool HasEntityValueType => _schema.Type.ValueType != null;

        protected virtual bool HasEntityWriteAccess => _schema.HasWriteAccess;

        /// <summary>
        /// True between the outermost BeginInit and its matching EndInit, which covers the core
        /// steps of Delete, Load and Save.
        /// </summary>
        protected bool IsInitializing => _initializationPending;

        #endregion

        #endregion

        #region Operations

        #region Public

        public void Delete()
        {
            // Nothing happens unless the binding is enabled. The write lock is disposed before
            // EndInit resumes the binding, and EndInit runs even when DeleteCore throws.
            CodabixEntityBinding binding = Binding;

            if (binding.IsEnabled == true)
            {
                ((ISupportInitialize)this).BeginInit();

                try
                {
                    using (ICodabixNodeLock @lock = binding.Service.LockWrite())
                    {
                        // Delete self...
                        DeleteCore();
                    }
                }
                finally
                {
                    ((ISupportInitialize)this).EndInit();
                }
            }
        }

        /// <summary>
        /// Both ISupportInitialize members are explicit and forward to virtual cores, so derived
        /// types change this behavior by overriding BeginInitCore and EndInitCore.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
            BeginInitCore();
        }

        void ISupportInitialize.EndInit()
        {
            EndInitCore();
        }

        public void Load()
        {
            Load(null);
        }

        public void Load(CodabixEntityLoadSettings settings)
        {
            // A null argument falls back to the shared default settings.
            settings = settings ?? CodabixEntityLoadSettings.Default;

            CodabixEntityBinding binding = Binding;

            // Loads only when the binding is active or already bound; otherwise the call does
            // nothing.
            if (binding.IsActive || binding.IsBound)
            {
                ((ISupportInitialize)this).BeginInit();

                try
                {
                    // As in Delete, the lock is released before EndInit resumes the binding, even
                    // on failure.
                    using (ICodabixNodeLock @lock = binding.Service.LockRead())
                    {
                        // Load self...
                        LoadCore(settings);
                    }
                }
                finally
                {
                    ((ISupportInitialize)this).EndInit();
                }
            }
        }

        public void Save()
        {
            Save(null);
        }

        public void Save(CodabixEntitySaveSettings settings)
        {
            // Stub entities are never saved, whatever the settings.
            if (this is ICodabixEntityStub)
            {
                return;
            }

            // Options is changed further down, after a node is created, and only on the object
            // Clone returns, never on the argument or on the shared Default.
            settings = (settings ?? CodabixEntitySaveSettings.Default).Clone();

            CodabixEntityBinding binding = Binding;

            // Evaluated once, before this method takes any lock. The State getter takes its own
            // read lock and compares against the node bound at this point.
            bool isModified = State == CodabixEntityState.Modified;

            bool createIfMissingIsEnabled = settings.IsEnabled(CodabixEntitySaveOptions.CreateIfMissing);
            bool includeModifiedIsEnabled = settings.IsEnabled(CodabixEntitySaveOptions.IncludeModified);
            bool includeUnmodifiedIsEnabled = settings.IsEnabled(CodabixEntitySaveOptions.IncludeUnmodified);

            // Proceeds when any option applies: CreateIfMissing for an unbound entity,
            // IncludeModified for a modified one, or IncludeUnmodified for an unmodified one. For
            // example, with only IncludeModified set, a bound entity whose declared values all
            // match its node is skipped entirely.
            if (createIfMissingIsEnabled == true && binding.IsBound == false ||
                  includeModifiedIsEnabled == true && isModified == true ||
                includeUnmodifiedIsEnabled == true && isModified == false)
            {
                // Even when an option applies, nothing is written unless the binding is enabled.
                if (binding.IsEnabled == true)
                {
                    // Captured before retrieval so that a different node returned by the service
                    // can be detected by reference.
                    ICodabixNode node = binding.Node;
                    var service = binding.Service;

                    ((ISupportInitialize)this).BeginInit();

                    try
                    {
                        using (ICodabixNodeLock @lock = service.LockWrite())
                        using (ICodabixNodeLockTransaction transaction = @lock.BeginTransaction())
                        {
                            // Get auto retrieval behavior...
                            CodabixNodeRetrievalOptions retrievalOptions = CodabixNodeRetrievalOptions.None;

                            // CreateIfMissing passes straight through. UpdateIfExists is requested
                            // either unconditionally or, with UpdateIfModified, only when State
                            // was Modified.
                            if (createIfMissingIsEnabled == true)
                            {
                                retrievalOptions |= CodabixNodeRetrievalOptions.CreateIfMissing;
                            }

                            if (settings.IsEnabled(CodabixEntitySaveOptions.UpdateIfExists) == true ||
                                  (isModified == true && settings.IsEnabled(CodabixEntitySaveOptions.UpdateIfModified) == true))
                            {
                                retrievalOptions |= CodabixNodeRetrievalOptions.UpdateIfExists;
                            }

                            // Retrieve node...
                            if (binding.Source != CodabixEntityBindingSource.Parent)
                            {
                                // Parent-sourced bindings skip the service lookup and keep their
                                // current node.
                                CodabixNodeRetrievalResult retrievalResult;

                                ICodabixNode retrievedNode = service.GetNode(this, retrievalOptions, out retrievalResult);

                                // Handle node change (different identifier)...
                                if (node != retrievedNode)
                                {
                                    // The old binding is dropped first; a null result leaves the
                                    // entity unbound, which then skips SaveCore.
                                    binding.Unbind();

                                    if (retrievedNode != null)
                                    {
                                        binding.Bind(service, retrievedNode);
                                    }

                                    // The node was just created by this call, so the settings
                                    // handed to SaveCore gain IncludeUnmodified.
                                    if (retrievalResult == CodabixNodeRetrievalResult.Created)
                                    {
                                        settings.Options |= CodabixEntitySaveOptions.IncludeUnmodified;
                                    }

                                    node = retrievedNode;
                                }
                            }

                            // Save in case of either already existing or just create on command...
                            if (binding.IsBound == true && node.IsDetached == false)
                            {
                                // Save specific...
                                SaveCore(settings);
                            }

                            // Committed even when SaveCore was skipped. If anything above throws,
                            // the using block disposes the transaction without reaching Commit.
                            transaction.Commit();
                        }
                    }
                    finally
                    {
                        ((ISupportInitialize)this).EndInit();
                    }
                }
            }
        }

        #endregion

        #region Protected

        protected virtual void BeginInitCore()
        {
            // Only the outermost call suspends the binding; nested calls only raise the counter.
            // For example, Save called inside a caller's own BeginInit/EndInit pair raises the
            // counter to 2 without a second Suspend.
            if (_initializationPending == false)
            {
                // Suspend behavior...
                Binding.Suspend(true);
            }

            _initializationPending = true;

            Interlocked.Increment(ref _initializationCounter);
        }

        /// <summary>
        /// Called once, on the first access to Binding.
        /// </summary>
        protected abstract CodabixEntityBinding CreateBinding();

        /// <summary>
        /// The base step only marks the entity in sync; an override that does not call it leaves
        /// the stored state as it was.
        /// </summary>
        protected virtual void DeleteCore()
        {
            _state = CodabixEntityState.InSync;
        }

        protected virtual void EndInitCore()
        {
            // The pending flag guards the decrement, so unmatched EndInit calls cannot push the
            // counter below zero, and only the call that brings it to zero resumes the binding.
            if (_initializationPending == true && Interlocked.Decrement(ref _initializationCounter) == 0)
            {
                _initializationPending = false;

                // Resume behaviour...
                Binding.Resume(true);
            }
        }

        /// <summary>
        /// Called from the Guid constructor before derived constructors run. The base returns the
        /// field that has not been assigned yet, so a schema has to come from an override.
        /// </summary>
        protected virtual ICodabixEntitySchema GetSchema()
        {
            return _schema;
        }

        /// <summary>
        /// Like DeleteCore, the base step only marks the entity in sync.
        /// </summary>
        protected virtual void LoadCore(CodabixEntityLoadSettings settings)
        {
            _state = CodabixEntityState.InSync;
        }

        /// <summary>
        /// Runs only when the binding is bound and its node is not detached; the base step marks
        /// the entity in sync.
        /// </summary>
        protected virtual void SaveCore(CodabixEntitySaveSettings settings)
        {
            _state = CodabixEntityState.InSync;
        }

        #endregion

        #region Helpers

        string ICodabixEntityNode.Description => EntityDescription;

        string ICodabixEntityNode.DisplayName => EntityDisplayName;

        bool ICodabixEntityNode.HasDescription => HasEntityDescription;

        bool ICodabixEntityNode.HasDisplayName => HasEntityDisplayName;

        bool ICodabixEntityNode.HasHistoryInterval => HasEntityHistoryInterval;

        bool ICodabixEntityNode.HasHistoryOptions => HasEntityHistoryOptions;

        bool ICodabixEntityNode.HasHistoryResolution => HasEntityHistoryResolution;

        bool ICodabixEntityNode.HasName => HasEntityName;

        bool ICodabixEntityNode.HasOperationAccess => HasEntityOperationAccess;

        bool ICodabixEntityNode.HasPath => HasEntityPath;

        bool ICodabixEntityNode.HasPathType => HasEntityPathType;

        bool ICodabixEntityNode.HasReadAccess => HasEntityReadAccess;

        bool ICodabixEntityNode.HasType => HasEntityType;

        bool ICodabixEntityNode.HasValueType => HasEntityValueType;

        bool ICodabixEntityNode.HasWriteAccess => HasEntityWriteAccess;

        int? ICodabixEntityNode.HistoryInterval => EntityHistoryInterval;

        CodabixNodeHistoryOptions ICodabixEntityNode.HistoryOptions => EntityHistoryOptions;

        double? ICodabixEntityNode.HistoryResolution => EntityHistoryResolution;

        /// <summary>
        /// Name-keyed schemas query the node by EntityName and every other key type by
        /// EntityIdentifier, which prefers the schema's identifier over the instance identifier.
        /// </summary>
        CodabixNodeQueryIdentifier ICodabixEntityNode.Identifier => _schema.KeyType == CodabixEntityKeyType.Identifier ? (CodabixNodeQueryIdentifier)EntityIdentifier : (CodabixNodeQueryIdentifier)EntityName;

        string ICodabixEntityNode.Name => EntityName;

        CodabixNodeOperationAccess ICodabixEntityNode.OperationAccess => EntityOperationAccess;

        object ICodabixEntityNode.Path => EntityPath;

        CodabixNodePropertyAccess ICodabixEntityNode.ReadPropertyAccess => EntityReadAccess;

        CodabixNodePropertyAccess ICodabixEntityNode.WritePropertyAccess
        {
            get
            {
                CodabixNodePropertyAccess writeAccess = EntityWriteAccess;

                // For name-keyed schemas, name, display name, value type, path type and path are
                // removed from the declared write access, whatever the schema grants.
                if (_schema.KeyType == CodabixEntityKeyType.Name)
                {
                    writeAccess &= ~CodabixNodePropertyAccess.DisplayName;
                    writeAccess &= ~CodabixNodePropertyAccess.Name;
                    writeAccess &= ~CodabixNodePropertyAccess.ValueType;
                    writeAccess &= ~CodabixNodePropertyAccess.PathType;
                    writeAccess &= ~CodabixNodePropertyAccess.Path;
                }

                return writeAccess;
            }
        }

        CodabixEntityType ICodabixEntityNode.Type => EntityType;

        #endregion

        #region Privates

        /// <summary>
        /// One slot per thread, so activations on different threads never see each other's
        /// identifier.
        /// </summary>
        [ThreadStatic]
        private static Guid? activationIdentifier;

        /// <summary>
        /// Creates an entity through its parameterless constructor, which then takes the specified identifier.
        /// </summary>
        internal static T Activate<T>(Guid identifier, Func<T> create)
        {
            // The previous value is restored afterwards. A nested Activate inside create therefore
            // keeps the outer value, and no identifier stays pending once create returns or
            // throws.
            Guid? previous = activationIdentifier;
            activationIdentifier = identifier;

            try
            {
                return create();
            }
            finally
            {
                activationIdentifier = previous;
            }
        }

        private static Guid TakeActivationIdentifier()
        {
            // Reads and clears the pending identifier, so only the first entity constructed on
            // this thread after Activate receives it.
            Guid identifier = activationIdentifier ?? Guid.Empty;
            activationIdentifier = null;
            return identifier;
        }

        private void SetIdentifier(Guid identifier)
        {
            // An identifier handed to Activate belongs to this entity only, never to the children it creates.
            activationIdentifier = null;

            _identifier = identifier;

            // Fallback order: the identifier passed in, then the schema's identifier, then a new
            // random Guid.
            if (_identifier == Guid.Empty)
            {
                _identifier = _schema.Identifier;
            }

            if (_identifier == Guid.Empty)
            {
                _identifier = Guid.NewGuid();
            }
        }

        #endregion

        #endregion
    }
}
