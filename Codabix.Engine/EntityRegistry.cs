/*
 * Keeps an in-memory map from identifier to entity that mirrors the folder nodes under one root
 * node of the Codabix node tree, and ties each entity to its own node. ResetEntityMappings
 * rebuilds the map by creating an entity for each folder child of the root node. It must run
 * before any node operation, because it sets the node service and root node that Lock, CreateNode,
 * GetNode and the rest go through. The dictionary is guarded by the GetSyncRoot monitor, and
 * node-tree changes use read or write locks from the node service. AddEntity and RemoveEntity take
 * the monitor first and the write lock second.
 */
using Codabix;
internal abstract class EntityRegistry<TEntity, TProvider> : EntityTypeRegistry<TEntity>, Codabix.EntityModel.ICodabixEntityService where TEntity : Codabix.EntityModel.ICodabixEntity where TProvider : Codabix.EntityModel.ICodabixEntityTypeProvider
{
    /// <summary>
    /// Parameter list passed to GetConstructor to find an entity type's constructor that takes a
    /// single Guid.
    /// </summary>
    private static readonly System.Type[] guidConstructorSignature = new System.Type[] { typeof(System.Guid) };

    /// <summary>
    /// Entities keyed by their Identifier; the public members read and change it only while holding
    /// the GetSyncRoot monitor.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<System.Guid, TEntity> entities;
    /// <summary>
    /// Global identifier of the root node whose folder children become this registry's entities.
    /// </summary>
    private readonly System.Guid identifier;
    /// <summary>
    /// Set by ResetEntityMappings and nulled by ClearEntityMappings; volatile because methods such
    /// as Lock and CreateNode read it without the monitor.
    /// </summary>
    private volatile Codabix.ICodabixNode node;
    private volatile Codabix.ICodabixNodeService nodeService;

    protected EntityRegistry(System.Guid identifier)
    {
        this.identifier = identifier;
        this.entities = new System.Collections.Generic.Dictionary<System.Guid, TEntity>();
    }

    public System.Guid Identifier { get { return identifier; } }

    public Codabix.ICodabixNode Node { get { return node; } }

    public Codabix.ICodabixNodeService NodeService { get { return nodeService; } }

    /// <summary>
    /// Returns the registered instance that shares the argument's Identifier, which may be a
    /// different object than the argument, or default when none is registered.
    /// </summary>
    public TEntity GetEntity(TEntity entity)
    {
        Lorvirix.Guard.DenyNull(entity, StringTable.GetString2(-1202370262), false);
        return FindEntity(entity.Identifier);
    }

    /// <summary>
    /// Gives default(TEntity), null for reference types, for an unknown identifier, since
    /// TryGetValue leaves the out value at its default.
    /// </summary>
    public TEntity FindEntity(System.Guid entityIdentifier)
    {
        lock (GetSyncRoot())
        {
            TEntity entity;
            entities.TryGetValue(entityIdentifier, out entity);
            return entity;
        }
    }

    /// <summary>
    /// Copies the values under the monitor and returns an array, so callers can enumerate after the
    /// lock is released even while entities are added or removed.
    /// </summary>
    public System.Collections.Generic.IEnumerable<TEntity> GetAllEntities()
    {
        System.Collections.Generic.List<TEntity> result = new System.Collections.Generic.List<TEntity>();
        lock (GetSyncRoot()) { result.AddRange(entities.Values); }
        return result.ToArray();
    }

    /// <summary>
    /// Same snapshot as GetAllEntities, typed as ICodabixEntity for the service interface.
    /// </summary>
    System.Collections.Generic.IEnumerable<Codabix.EntityModel.ICodabixEntity> Codabix.EntityModel.ICodabixEntityService.GetEntities()
    {
        System.Collections.Generic.List<Codabix.EntityModel.ICodabixEntity> result = new System.Collections.Generic.List<Codabix.EntityModel.ICodabixEntity>();
        lock (GetSyncRoot()) { foreach (TEntity entity in entities.Values) { result.Add(entity); } }
        return result.ToArray();
    }

    /// <summary>
    /// Returns an empty array when the base registry has not registered TEntityFilter, otherwise a
    /// snapshot filtered by runtime type; the nested GetAllEntities call re-enters the same
    /// monitor, which a C# lock allows on the owning thread.
    /// </summary>
    public System.Collections.Generic.IEnumerable<TEntityFilter> GetEntitiesOfType<TEntityFilter>() where TEntityFilter : TEntity
    {
        lock (GetSyncRoot())
        {
            if (IsRegistered<TEntityFilter>())
            {
                return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OfType<TEntityFilter>(GetAllEntities()));
            }
        }
        return new TEntityFilter[0];
    }

    public bool ContainsEntity(TEntity entity)
    {
        Lorvirix.Guard.DenyNull(entity, StringTable.GetString2(-1202370262), false);
        lock (GetSyncRoot()) { return entities.ContainsKey(entity.Identifier); }
    }

    /// <summary>
    /// Takes the monitor before the node write lock, the same order RemoveEntity uses, and leaves
    /// binding and storing to AttachEntity.
    /// </summary>
    public void AddEntity(TEntity entity)
    {
        Lorvirix.Guard.DenyNull(entity, StringTable.GetString2(-1202370262), false);
        lock (GetSyncRoot())
        {
            using (LockWrite())
            {
                AttachEntity(entity);
            }
        }
    }

    /// <summary>
    /// Objects that are not TEntity are ignored silently rather than rejected.
    /// </summary>
    void Codabix.EntityModel.ICodabixEntityService.RegisterEntity(Codabix.EntityModel.ICodabixEntity entity)
    {
        Lorvirix.Guard.DenyNull(entity, StringTable.GetString2(-1202370262), false);
        if (entity is TEntity typedEntity)
        {
            AddEntity(typedEntity);
        }
    }

    public void RemoveEntity(TEntity entity)
    {
        Lorvirix.Guard.DenyNull(entity, StringTable.GetString2(-1202370262), false);
        lock (GetSyncRoot()) { DetachEntity(entity); }
    }

    /// <summary>
    /// As with RegisterEntity, objects of another entity kind pass through without effect.
    /// </summary>
    void Codabix.EntityModel.ICodabixEntityService.UnregisterEntity(Codabix.EntityModel.ICodabixEntity entity)
    {
        Lorvirix.Guard.DenyNull(entity, StringTable.GetString2(-1202370262), false);
        if (entity is TEntity typedEntity)
        {
            RemoveEntity(typedEntity);
        }
    }

    /// <summary>
    /// Builds an instance of the type the base registry maps to this identifier, or defers to
    /// CreateDefaultEntity when it maps none.
    /// </summary>
    protected virtual TEntity CreateEntity(System.Guid entityIdentifier)
    {
        System.Type entityType = GetEntityType(entityIdentifier);
        if (entityType == null)
        {
            return CreateDefaultEntity(entityIdentifier);
        }
        System.Reflection.ConstructorInfo defaultConstructor = entityType.GetConstructor(System.Type.EmptyTypes);
        System.Reflection.ConstructorInfo guidConstructor = entityType.GetConstructor(guidConstructorSignature);
        try
        {
            // Activator with the parameterless constructor is used when the identifier is
            // Guid.Empty and such a constructor exists, or whenever there is no (Guid)
            // constructor; a type with only a (Guid) constructor and a non-empty identifier goes
            // to the Invoke below with that identifier.
            if (entityIdentifier == System.Guid.Empty && defaultConstructor != null || guidConstructor == null)
            {
                return (TEntity)System.Activator.CreateInstance(entityType);
            }
            return (TEntity)guidConstructor.Invoke(new object[] { entityIdentifier });
        }
        catch (System.Reflection.TargetInvocationException ex)
        {
            // Activator.CreateInstance and ConstructorInfo.Invoke both wrap constructor exceptions
            // in TargetInvocationException; this rethrows the inner exception with its original
            // stack, and the throw after it only satisfies the compiler's return-path check.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(ex.InnerException ?? ex);
            throw;
        }
    }

    /// <summary>
    /// The base version returns default(TEntity), which ResetEntityMappings treats as no entity and
    /// skips the node.
    /// </summary>
    protected virtual TEntity CreateDefaultEntity(System.Guid entityIdentifier)
    {
        return default(TEntity);
    }

    /// <summary>
    /// Called by AddEntity with the monitor and write lock held. Registers the entity's runtime
    /// type with the base registry when it is unknown, so later GetEntitiesOfType and CreateEntity
    /// calls see that type.
    /// </summary>
    protected virtual void AttachEntity(TEntity entity)
    {
        System.Type entityType = entity.GetType();
        if (!IsEntityType(entityType)) { Register(entityType); }
        TEntity existing;
        entities.TryGetValue(entity.Identifier, out existing);
        // A different instance under the same identifier is unbound and disposed before the new
        // one takes its key; re-adding the same instance keeps it but still rebinds, loads and
        // saves it.
        if (!object.Equals(existing, null) && !object.Equals(existing, entity))
        {
            existing.Binding.Unbind();
            ((System.IDisposable)(existing as Codabix.EntityModel.ICodabixEntityObject))?.Dispose();
        }
        Codabix.EntityModel.CodabixEntityBinding binding = entity.Binding;
        binding.Bind(this);
        // the values the nodes hold (e.g. Control/IsActive) before the entity saves its own
        entity.Load();
        // Entities in the Materializing state are loaded but not saved back.
        if (entity.State != Codabix.EntityModel.CodabixEntityState.Materializing)
        {
            Codabix.EntityModel.CodabixEntitySaveSettings saveSettings = new Codabix.EntityModel.CodabixEntitySaveSettings();
            saveSettings.Options &= (Codabix.EntityModel.CodabixEntitySaveOptions)(~16);
            entity.Save(saveSettings);
        }
        // A new identifier is added, an existing different instance is replaced under its key, and
        // the same instance leaves the dictionary unchanged.
        if (object.Equals(existing, null))
        {
            entities.Add(entity.Identifier, entity);
            return;
        }
        if (!object.Equals(existing, entity))
        {
            entities[entity.Identifier] = entity;
        }
    }

    /// <summary>
    /// Clears the map, takes the first registered ICodabixNodeService (Enumerable.First throws when
    /// the host has none), then finds the root node under a write lock.
    /// </summary>
    protected override void ResetEntityMappings()
    {
        base.ResetEntityMappings();
        entities.Clear();
        // Must be assigned before LockWrite below, because LockWrite goes through nodeService.
        nodeService = System.Linq.Enumerable.First(Codabix.Engine.CodabixEngine.GetServiceHost().GetServices<Codabix.ICodabixNodeService>());
        using (Codabix.ICodabixNodeLock nodeLock = LockWrite())
        {
            node = nodeLock.FindNode(identifier, Codabix.CodabixFindNodeOptions.Deep);
            System.Collections.Generic.IReadOnlyList<Codabix.ICodabixNode> children = node.Children;
            int count = children.Count;
            for (int i = 0; i < count; i++)
            {
                Codabix.ICodabixNode child = children[i];
                // Only folder children become entities, each created from the child's global
                // identifier and bound to that child before AddEntity loads and saves it.
                if (child.Type.IsFolderNode())
                {
                    TEntity entity = CreateEntity(child.Identifier.Global);
                    if (entity != null)
                    {
                        entity.Binding.Bind(this, child);
                        AddEntity(entity);
                        // Initialize runs only after the entity is in the map, so FindEntity
                        // already returns it during initialization.
                        if (entity is Codabix.EntityModel.ICodabixInitializableEntityObject initializable)
                        {
                            initializable.Initialize();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Afterwards node and nodeService are null, so node operations need ResetEntityMappings to run
    /// again.
    /// </summary>
    protected override void ClearEntityMappings()
    {
        base.ClearEntityMappings();
        entities.Clear();
        node = null;
        nodeService = null;
    }

    /// <summary>
    /// Does nothing for an identifier that is not registered; otherwise removes the key, then
    /// unbinds and disposes the passed entity.
    /// </summary>
    protected virtual void DetachEntity(TEntity entity)
    {
        using (LockWrite())
        {
            System.Guid entityIdentifier = entity.Identifier;
            if (entities.ContainsKey(entityIdentifier))
            {
                entities.Remove(entityIdentifier);
                entity.Binding.Unbind();
                ((System.IDisposable)(entity as Codabix.EntityModel.ICodabixEntityObject))?.Dispose();
            }
        }
    }

    /// <summary>
    /// Drops the entity keyed by the type's CodabixEntityIdentifierAttribute value before the base
    /// registry handles the type; types without the attribute leave the map unchanged.
    /// </summary>
    protected override void RemoveByAttribute(System.Type typeToReset)
    {
        var attribute = System.Reflection.CustomAttributeExtensions.GetCustomAttribute<Codabix.EntityModel.CodabixEntityIdentifierAttribute>(typeToReset);
        if (attribute != null)
        {
            System.Guid entityIdentifier = attribute.Value;
            if (entities.ContainsKey(entityIdentifier)) { entities.Remove(entityIdentifier); }
        }
        base.RemoveByAttribute(typeToReset);
    }

    /// <summary>
    /// Returns the bound node while it is still attached; otherwise searches under the parent
    /// entity's node, or the root node when there is none, and creates a prepared node there only
    /// if the search finds nothing.
    /// </summary>
    public Codabix.ICodabixNode CreateNode(Codabix.EntityModel.ICodabixEntity entity)
    {
        Lorvirix.Guard.DenyNull(entity, StringTable.GetString2(-1202370262), false);
        Codabix.ICodabixNode entityNode = entity.Binding.Node;
        if (entityNode == null || entityNode.IsDetached)
        {
            using (Codabix.ICodabixNodeLock nodeLock = LockWrite())
            {
                Codabix.ICodabixNode parentNode = GetParentEntity(entity)?.Binding?.Node ?? node;
                Codabix.CodabixNodeQueryIdentifier query = Codabix.CodabixNodeQueryIdentifier.Of(entity);
                entityNode = parentNode.FindNode(query, Codabix.CodabixFindNodeOptions.Deep);
                if (entityNode == null)
                {
                    Codabix.CodabixNodeStructure structure = Codabix.CodabixNodeStructure.Of(entity);
                    structure.ParentIdentifier = parentNode.Identifier;
                    nodeService.PrepareNode(structure, Codabix.CodabixPrepareNodeOptions.Recursive, null);
                    entityNode = nodeLock.CreateNode(structure);
                }
            }
        }
        return entityNode;
    }

    /// <summary>
    /// Does nothing for an entity without a node or whose node is already detached.
    /// </summary>
    public void DeleteNode(Codabix.EntityModel.ICodabixEntity entity)
    {
        Lorvirix.Guard.DenyNull(entity, StringTable.GetString2(-1202370262), false);
        Codabix.ICodabixNode entityNode = entity.Binding.Node;
        if (entityNode != null && !entityNode.IsDetached)
        {
            using (Codabix.ICodabixNodeLock nodeLock = LockWrite())
            {
                nodeLock.DeleteNode(entityNode.Identifier);
            }
        }
    }

    /// <summary>
    /// Overload that discards the retrieval result.
    /// </summary>
    public Codabix.ICodabixNode GetNode(Codabix.EntityModel.ICodabixEntity entity, Codabix.CodabixNodeRetrievalOptions options)
    {
        Codabix.CodabixNodeRetrievalResult result;
        return GetNode(entity, options, out result);
    }

    /// <summary>
    /// With no options it only reads, under a read lock, and never creates or changes nodes; any
    /// option switches to a write lock and a transaction committed at the end. result stays default
    /// when nothing is found or created, is Retrieved for a found node, and Created or
    /// PrototypeChanged when a node is made or rewritten.
    /// </summary>
    public Codabix.ICodabixNode GetNode(Codabix.EntityModel.ICodabixEntity entity, Codabix.CodabixNodeRetrievalOptions options, out Codabix.CodabixNodeRetrievalResult result)
    {
        Lorvirix.Guard.DenyNull(entity, StringTable.GetString2(-1202370262), false);
        result = default(Codabix.CodabixNodeRetrievalResult);
        bool create = options.IsSet(Codabix.CodabixNodeRetrievalOptions.Create);
        bool overwrite = options.IsSet(Codabix.CodabixNodeRetrievalOptions.Overwrite);
        Codabix.ICodabixNode entityNode = null;
        bool found = false;
        Codabix.CodabixNodeLockMode lockMode = default(Codabix.CodabixNodeLockMode);
        if (options != 0) { lockMode = Codabix.CodabixNodeLockMode.Write; }
        using (Codabix.ICodabixNodeLock nodeLock = Lock(lockMode))
        {
            // Null when a parameter's In or Out folder is missing under a read lock, and the
            // method then returns null.
            Codabix.ICodabixNode parentNode = GetParentNode(nodeLock, entity);
            if (parentNode != null)
            {
                Codabix.CodabixNodeQueryIdentifier query = Codabix.CodabixNodeQueryIdentifier.Of(entity);
                entityNode = parentNode.FindNode(query, Codabix.CodabixFindNodeOptions.Deep);
                found = entityNode != null;
                if (found) { result = Codabix.CodabixNodeRetrievalResult.Retrieved; }
                if (options != 0)
                {
                    using (Codabix.ICodabixNodeLockTransaction transaction = nodeLock.BeginTransaction())
                    {
                        bool prototypeChanged = false;
                        // With Overwrite, a found node whose folder-or-not kind differs from the
                        // entity's node type is deleted so it can be rebuilt.
                        if (entityNode != null && entity is Codabix.EntityModel.ICodabixEntityNode typedEntityNode && overwrite)
                        {
                            Codabix.CodabixNodeType nodeType = typedEntityNode.Type.NodeType;
                            if (entityNode.Type.IsFolderNode() != nodeType.IsFolderNode())
                            {
                                nodeLock.DeleteNode(entityNode.Identifier);
                                entityNode = null;
                                prototypeChanged = true;
                            }
                        }
                        Codabix.CodabixNodeStructure structure = Codabix.CodabixNodeStructure.Of(entity);
                        structure.ParentIdentifier = parentNode.Identifier;
                        // Example: under Overwrite, a found node with a kind mismatch leaves found
                        // true and entityNode null, so it is recreated even without Create and
                        // result becomes PrototypeChanged; a found node without a mismatch goes to
                        // the Overwrite branch instead.
                        if (entityNode == null && (create | found))
                        {
                            nodeService.PrepareNode(structure, Codabix.CodabixPrepareNodeOptions.Recursive, null);
                            entityNode = nodeLock.CreateNode(structure);
                            result = prototypeChanged ? Codabix.CodabixNodeRetrievalResult.PrototypeChanged : Codabix.CodabixNodeRetrievalResult.Created;
                        }
                        else if (overwrite)
                        {
                            structure.ResetGuid();
                            if (entityNode != null)
                            {
                                nodeService.PrepareNode(structure, Codabix.CodabixPrepareNodeOptions.Recursive, entityNode);
                                nodeLock.UpdateNode(entityNode.Identifier, structure);
                                result = Codabix.CodabixNodeRetrievalResult.PrototypeChanged;
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
        }
        return entityNode;
    }

    /// <summary>
    /// Every lock comes from nodeService, so these methods need ResetEntityMappings to have run;
    /// mode 0 is what LockRead passes.
    /// </summary>
    public Codabix.ICodabixNodeLock Lock(Codabix.CodabixNodeLockMode mode)
    {
        return nodeService.EnterLock(mode);
    }

    public System.Threading.Tasks.Task<Codabix.ICodabixNodeLock> LockAsync(Codabix.CodabixNodeLockMode mode)
    {
        return nodeService.EnterLockAsync(mode);
    }

    public Codabix.ICodabixNodeLock LockRead()
    {
        return Lock(0);
    }

    public System.Threading.Tasks.Task<Codabix.ICodabixNodeLock> LockReadAsync()
    {
        return LockAsync(0);
    }

    public Codabix.ICodabixNodeLock LockWrite()
    {
        return Lock(Codabix.CodabixNodeLockMode.Write);
    }

    public System.Threading.Tasks.Task<Codabix.ICodabixNodeLock> LockWriteAsync()
    {
        return LockAsync(Codabix.CodabixNodeLockMode.Write);
    }

    /// <summary>
    /// Rewrites the entity's attached node from its current structure under the same parent; a
    /// change between folder and non-folder kind deletes the node and creates a new one.
    /// </summary>
    public Codabix.ICodabixNode UpdateNode(Codabix.EntityModel.ICodabixEntity entity)
    {
        Lorvirix.Guard.DenyNull(entity, StringTable.GetString2(-1202370262), false);
        Codabix.ICodabixNode entityNode = entity.Binding.Node;
        if (entityNode != null && !entityNode.IsDetached)
        {
            using (Codabix.ICodabixNodeLock nodeLock = LockWrite())
            {
                Codabix.CodabixNodeStructure structure = Codabix.CodabixNodeStructure.Of(entity);
                // The parent is read here, before a possible delete nulls entityNode.
                structure.ParentIdentifier = entityNode.Parent.Identifier;
                if (entityNode.Type.IsFolderNode() != structure.Type.IsFolderNode())
                {
                    nodeLock.DeleteNode(entityNode.Identifier);
                    entityNode = null;
                }
                if (entityNode == null)
                {
                    entityNode = nodeLock.CreateNode(structure);
                }
                else
                {
                    structure.ResetGuid();
                    nodeService.PrepareNode(structure, Codabix.CodabixPrepareNodeOptions.Recursive, entityNode);
                    nodeLock.UpdateNode(entityNode.Identifier, structure);
                }
            }
        }
        return entityNode;
    }

    /// <summary>
    /// Returns the node's current value, or default when unbound, if the node is detached or not a
    /// Value or File node; otherwise returns the converted value handed to WriteNodeValueScheduled.
    /// </summary>
    public Codabix.CodabixNodeValue UpdateNodeValue<T>(Codabix.EntityModel.ICodabixEntity entity, T value)
    {
        Lorvirix.Guard.DenyNull(entity, StringTable.GetString2(-1202370262), false);
        Codabix.ICodabixNode entityNode = entity.Binding.Node;
        Codabix.CodabixNodeValue nodeValue = entityNode != null ? entityNode.Value : default(Codabix.CodabixNodeValue);
        if (entityNode != null && !entityNode.IsDetached)
        {
            Codabix.CodabixNodeType nodeType = entityNode.Type;
            Codabix.CodabixType valueType = entityNode.ValueType;
            // Undefined and Parameter are names of Folder and Value in this checkout: the value-holding kinds are named instead.
            if (nodeType == Codabix.CodabixNodeType.Value || nodeType == Codabix.CodabixNodeType.File)
            {
                // Uses the runtime type of a non-null value, otherwise T, and unwraps Nullable so
                // a nullable enum counts as an enum.
                System.Type type = typeof(T);
                if (!object.Equals(value, null)) { type = value.GetType(); }
                type = System.Nullable.GetUnderlyingType(type) ?? type;
                // For an enum member Red = 2, a string-typed node gets "Red", a numeric node gets
                // 2 through Convert.ToInt32, and any other value type gets the enum object itself.
                if (type.IsEnum)
                {
                    if (valueType.TypeCode == Codabix.CodabixTypeCode.String)
                    {
                        object enumValue = System.Enum.ToObject(type, value);
                        nodeValue = new Codabix.CodabixNodeValue(System.Enum.GetName(type, enumValue));
                    }
                    else if (valueType.IsNumeric)
                    {
                        nodeValue = new Codabix.CodabixNodeValue((object)System.Convert.ToInt32((object)value));
                    }
                    else
                    {
                        nodeValue = new Codabix.CodabixNodeValue((object)value);
                    }
                }
                else
                {
                    nodeValue = new Codabix.CodabixNodeValue((object)value);
                }
                nodeService.WriteNodeValueScheduled(entityNode, nodeValue);
            }
        }
        return nodeValue;
    }

    /// <summary>
    /// A parameter maps to its Method, another member to its Owner, an entity object to its Parent;
    /// any other entity is returned as its own parent.
    /// </summary>
    private Codabix.EntityModel.ICodabixEntity GetParentEntity(Codabix.EntityModel.ICodabixEntity entity)
    {
        Codabix.EntityModel.ICodabixEntity parent = entity;
        if (entity is Codabix.EntityModel.ICodabixEntityMember member)
        {
            if (member is Codabix.EntityModel.ICodabixEntityParameter parameter)
            {
                parent = parameter.Method;
            }
            else
            {
                parent = member.Owner;
            }
        }
        else if (entity is Codabix.EntityModel.ICodabixEntityObject entityObject)
        {
            parent = entityObject.Parent;
        }
        return parent;
    }

    /// <summary>
    /// Falls back to the root node when the parent entity has no node. For an In or Out parameter
    /// it descends to a named subfolder of the owner node, created as a Folder only under a write
    /// lock; other directions keep the owner node.
    /// </summary>
    private Codabix.ICodabixNode GetParentNode(Codabix.ICodabixNodeLock nodeLock, Codabix.EntityModel.ICodabixEntity entity)
    {
        Codabix.ICodabixNode parentNode = GetParentEntity(entity)?.Binding?.Node;
        if (parentNode == null) { parentNode = node; }
        Codabix.EntityModel.ICodabixEntityParameter parameter = entity as Codabix.EntityModel.ICodabixEntityParameter;
        if (parentNode != null && parameter != null)
        {
            Codabix.ICodabixNode ownerNode = parentNode;
            Codabix.CodabixNodeArgumentDirection direction = parameter.Schema.Direction;
            if (direction == Codabix.CodabixNodeArgumentDirection.In)
            {
                parentNode = ownerNode.FindNode((Codabix.CodabixNodeQueryIdentifier)StringTable.GetString2(-1202370247), Codabix.CodabixFindNodeOptions.Deep);
                if (parentNode == null && nodeLock.Mode == Codabix.CodabixNodeLockMode.Write)
                {
                    Codabix.CodabixNodeStructure structure = new Codabix.CodabixNodeStructure();
                    structure.ParentIdentifier = ownerNode.Identifier;
                    structure.Name = StringTable.GetString2(-1202370247);
                    structure.Type = Codabix.CodabixNodeType.Folder;
                    parentNode = nodeLock.CreateNode(structure);
                }
            }
            else if (direction == Codabix.CodabixNodeArgumentDirection.Out)
            {
                parentNode = ownerNode.FindNode((Codabix.CodabixNodeQueryIdentifier)StringTable.GetString2(-1202370112), Codabix.CodabixFindNodeOptions.Deep);
                if (parentNode == null && nodeLock.Mode == Codabix.CodabixNodeLockMode.Write)
                {
                    Codabix.CodabixNodeStructure structure = new Codabix.CodabixNodeStructure();
                    structure.ParentIdentifier = ownerNode.Identifier;
                    structure.Name = StringTable.GetString2(-1202370112);
                    structure.Type = Codabix.CodabixNodeType.Folder;
                    parentNode = nodeLock.CreateNode(structure);
                }
            }
        }
        return parentNode;
    }
}
