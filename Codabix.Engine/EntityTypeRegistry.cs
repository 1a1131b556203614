/*
 * Maps Guid identifiers to entity types derived from TEntityBase, taking each identifier from the
 * type's CodabixEntityIdentifierAttribute. Registering checks the type by reflection: it must
 * derive from TEntityBase, must not be a stub, must have a public parameterless or single-Guid
 * constructor, and must carry the attribute. It is then added under that attribute's Guid. The
 * generic overloads only forward to the Type overloads. Reads, adds and removes on the dictionary
 * take the lock returned by GetCollectionLock. Stub types count as entity types without needing
 * any mapping.
 */
using System.Reflection;
using Codabix.EntityModel;
using Lorvirix;

internal abstract class EntityTypeRegistry<TEntityBase> : EntityRegistryBase
    where TEntityBase : ICodabixEntity {
    /// <summary>
    /// Argument list used to look up a public constructor that takes exactly one Guid.
    /// </summary>
    private static readonly Type[] EntityConstructorWithIdentifierParameters = [typeof(Guid)];

    private readonly Dictionary<Guid, Type> _entityIdentifierMapping;

    protected EntityTypeRegistry() {
        this._entityIdentifierMapping = [];
    }

    public Type? GetEntityType(Guid id) {
        lock (this.GetCollectionLock()) {
            // An unknown id gives null rather than an exception.
            if (this._entityIdentifierMapping.ContainsKey(id)) {
                return this._entityIdentifierMapping[id];
            }
        }

        return null;
    }

    public bool IsRegistered<TEntity>() where TEntity : TEntityBase
        => this.IsEntityType(typeof(TEntity));

    public bool IsEntityType(Type type) {
        Guard.DenyNull(type, nameof(type), false);

        // Any stub type answers true at once, even though stubs can never be registered.
        if (typeof(ICodabixEntityStub).IsAssignableFrom(type)) {
            return true;
        }

        var customAttribute = type.GetCustomAttribute<CodabixEntityIdentifierAttribute>();

        lock (this.GetCollectionLock()) {
            // Only the key is compared, so this is also true when a different type is mapped under
            // the same Guid.
            return customAttribute != null && this._entityIdentifierMapping.ContainsKey(customAttribute.Value);
        }
    }

    public void Unregister<TEntity>() where TEntity : TEntityBase
        => this.Unregister(typeof(TEntity));

    public void Unregister(Type type) {
        Guard.DenyNull(type, nameof(type), false);

        this.RemoveByAttribute(type);
    }

    public void Register<TEntity>() where TEntity : TEntityBase
        => this.Register(typeof(TEntity));

    public void Register(Type type) {
        Guard.DenyNull(type, nameof(type), false);

        this.RegisterType(type);
    }

    // Inner Implementation
    protected virtual void RegisterType(Type type) {
        if (!typeof(TEntityBase).IsAssignableFrom(type)) {
            throw new ArgumentException("Specified type must inherit from " + typeof(TEntityBase).Name + " and proxy.");
        }

        if (typeof(ICodabixEntityStub).IsAssignableFrom(type)) {
            throw new ArgumentException("The specified type must not be a ICodabixEntityStub type.");
        }

        var publicParameterlessConstructor = type.GetConstructor(Type.EmptyTypes);
        var publicIdentifierConstructor = type.GetConstructor(EntityConstructorWithIdentifierParameters);

        // Either constructor is enough; only a type lacking both is rejected.
        if (publicParameterlessConstructor == null && publicIdentifierConstructor == null) {
            throw new ArgumentException("Specified type must provide a parameterless public constructor or a public constructor with an unique by parameter Guid.");
        }

        // Check for identifier attribute
        var customAttribute = type.GetCustomAttribute<CodabixEntityIdentifierAttribute>();

        if (customAttribute == null) {
            throw new ArgumentException("The specified type must decorate the CodabixEntityIdentifierAttribute to provide the unique identifier.");
        }

        // Register entity to mapping
        this.AddMapping(type, customAttribute.Value);
    }

    protected virtual void AddMapping(Type type, Guid identifier) {
        lock (this.GetCollectionLock()) {
            // An identifier that is already mapped keeps its first type. A second type with the
            // same Guid is dropped without error, and registering the same type twice does
            // nothing.
            if (!this._entityIdentifierMapping.ContainsKey(identifier)) {
                this._entityIdentifierMapping.Add(identifier, type);
            }
        }
    }

    protected override void ResetEntityMappings() {
        base.ResetEntityMappings();

        // The mapping is emptied after the base reset, leaving no type registered.
        this._entityIdentifierMapping.Clear();
    }

    protected override void ClearInternal() {
        base.ClearInternal();

        this._entityIdentifierMapping.Clear();
    }

    protected virtual void RemoveByAttribute(Type type) {
        var customAttribute = type.GetCustomAttribute<CodabixEntityIdentifierAttribute>();

        // A type without the attribute is ignored and no error is raised.
        if (customAttribute != null) {
            this.RemoveMapping(type, customAttribute.Value);
        }
    }

    protected virtual void RemoveMapping(Type type, Guid identifier) {
        lock (this.GetCollectionLock()) {
            // Removal goes by Guid alone, so whatever type is mapped under it is removed, even if
            // it is not the type passed in.
            if (this._entityIdentifierMapping.ContainsKey(identifier)) {
                this._entityIdentifierMapping.Remove(identifier);
            }
        }
    }
}
