/*
 * Builds, caches and serves an entity schema for a CLR type that implements ICodabixEntityObject,
 * using reflection. The constructor reads the type's entity attributes and its constructors once,
 * and every override then prefers an attribute value and falls back to the base schema. Of
 * resolves a CodabixEntityTypeAttribute redirection, checks the type, and returns one shared
 * schema per resolved type from a locked cache, creating it as the generic subclass closed over
 * that type. Members are produced lazily from inherited members, an optional element member for
 * collection types, and attributed properties and methods, each nested entity type being resolved
 * again through Of. CreateEntity chooses a constructor based on whether an identifier is supplied.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Runtime.ExceptionServices;
using Lorvirix;
using Lorvirix.Resources;

namespace Codabix.EntityModel.Schema
{
    public class CodabixEntityObjectTypeSchema : CodabixEntityObjectSchema, ICodabixEntityObjectTypeSchema, ICodabixEntityObjectSchema, ICodabixEntitySchema, ICodabixEntityReflectionSchema, ICodabixEntityResourceContainer
    {

        #region Locals

        /// <summary>
        /// A null binder makes GetConstructor use the default binder, so the lookups below require
        /// an exact parameter match.
        /// </summary>
        private static readonly Binder ConstructorBinder = null;
        private static readonly ParameterModifier[] ConstructorModifiers = new ParameterModifier[0];
        /// <summary>
        /// Signature of the explicit constructor: a single Guid, the identifier passed to
        /// CreateEntity.
        /// </summary>
        private static readonly Type[] IdentifierConstructorParameters = new Type[] { typeof(Guid) };
        /// <summary>
        /// Either constructor field is null when the type declares no matching instance
        /// constructor; CreateEntity tests both before it uses them.
        /// </summary>
        private readonly ConstructorInfo implicitConstructor;
        private readonly ConstructorInfo explicitConstructor;
        /// <summary>
        /// Each attribute field is null when the type lacks that attribute, and the matching
        /// override then falls back to the base value.
        /// </summary>
        private readonly CodabixEntityAttribute attribute;
        private readonly CodabixEntityBindingAttribute bindingAttribute;
        private readonly CodabixEntityHistoryAttribute historyAttribute;
        private readonly CodabixEntityIdentifierAttribute identifierAttribute;
        private readonly CodabixEntityOperationAccessAttribute operationAccessAttribute;
        private readonly CodabixEntityReadAccessAttribute readAccessAttribute;
        private readonly CodabixEntityResourcesAttribute resourcesAttribute;
        private readonly CodabixEntityWriteAccessAttribute writeAccessAttribute;
        private readonly Type objectType;

        /// <summary>
        /// Keyed by the type after redirection; it is read and written only while schemaCacheLock
        /// is held, so concurrent callers get the same schema instance.
        /// </summary>
        private static readonly Dictionary<Type, ICodabixEntityObjectTypeSchema> schemaCache = new Dictionary<Type, ICodabixEntityObjectTypeSchema>();
        private static readonly object schemaCacheLock = new object();

        #endregion

        #region Overrides

        public override CodabixEntityBindingMode BindingMode
        {
            get => this.bindingAttribute?.Mode ?? base.BindingMode;
        }

        public override String Description
        {
            // Precedence is localized resource text for the "Description" key, then the attribute
            // text, then the base value.
            get => this.GetText("Description") ?? this.attribute?.Description ?? base.Description;
        }

        public override String DisplayName
        {
            get => this.GetText() ?? this.attribute?.DisplayName ?? base.DisplayName;
        }

        public override Boolean HasDescription
        {
            // Only resource and attribute text are checked, so this can be false while Description
            // still returns a non-null base value.
            get => !String.IsNullOrEmpty(this.GetText("Description")) || !String.IsNullOrEmpty(this.attribute?.Description);
        }

        public override Boolean HasDisplayName
        {
            get => !String.IsNullOrEmpty(this.GetText()) || !String.IsNullOrEmpty(this.attribute?.DisplayName);
        }

        public override Boolean HasHistoryInterval
        {
            get => this.historyAttribute?.HasInterval ?? false;
        }

        public override Boolean HasHistoryOptions
        {
            get => (this.historyAttribute != null);
        }

        public override Boolean HasHistoryResolution
        {
            get => this.historyAttribute?.HasResolution ?? false;
        }

        public override Boolean HasName
        {
            // For name-keyed entities the base decides; otherwise a name counts only when the
            // entity attribute supplies a non-empty one.
            get => this.KeyType == CodabixEntityKeyType.Name ? base.HasName : !String.IsNullOrEmpty(this.attribute?.Name);
        }

        public override Boolean HasOperationAccess
        {
            get => (this.operationAccessAttribute != null) || base.HasOperationAccess;
        }

        public override Boolean HasReadAccess
        {
            get => (this.readAccessAttribute != null) || base.HasReadAccess;
        }

        public override Boolean HasWriteAccess
        {
            get => (this.writeAccessAttribute != null) || base.HasWriteAccess;
        }

        public override Int32? HistoryInterval
        {
            // `??` binds tighter than `?:`, so this reads (attribute?.HasInterval ?? false) ?
            // Interval : null, and a missing attribute gives null.
            get => this.historyAttribute?.HasInterval ?? false ? this.historyAttribute.Interval : null;
        }

        public override CodabixNodeHistoryOptions HistoryOptions
        {
            get => this.historyAttribute?.Options ?? base.HistoryOptions;
        }

        public override Double? HistoryResolution
        {
            get => this.historyAttribute?.HasResolution ?? false ? this.historyAttribute.Resolution : null;
        }

        public override Guid Identifier
        {
            get => this.identifierAttribute?.Value ?? base.Identifier;
        }

        public override CodabixEntityKeyType KeyType
        {
            // Without an entity attribute, or when it carries no key type value, the base key type
            // is used.
            get => this.attribute?.KeyTypeValue ?? base.KeyType;
        }

        public override String Name
        {
            get => this.attribute?.Name ?? base.Name;
        }

        String ICodabixEntityResourceContainer.Name
        {
            // Resource lookups use the resources attribute's name when it has one, otherwise the
            // schema name (attribute name or CLR type name).
            get => this.resourcesAttribute?.Name ?? this.Name;
        }

        public Type ObjectType
        {
            get => this.objectType;
        }

        public override CodabixNodeOperationAccess OperationAccess
        {
            get => this.operationAccessAttribute?.Access ?? base.OperationAccess;
        }

        String ICodabixEntityResourceContainer.Path
        {
            get => this.GetPath();
        }

        ICodabixEntityResourceContainer ICodabixEntityResourceContainer.Parent
        {
            // A type schema is always a root resource container.
            get => null;
        }

        public override CodabixNodePropertyAccess ReadAccess
        {
            get => this.readAccessAttribute?.Access ?? base.ReadAccess;
        }

        Type ICodabixEntityReflectionSchema.ReflectedType
        {
            get => this.objectType;
        }

        ICustomAttributeProvider ICodabixEntityReflectionSchema.Target
        {
            get => this.objectType;
        }

        public override CodabixNodePropertyAccess WriteAccess
        {
            get => this.writeAccessAttribute?.Access ?? base.WriteAccess;
        }

        #endregion

        #region Creators

        /// <summary>
        /// The base arguments are computed before the body runs, so GetName and GetType perform the
        /// first null checks; the name is the CLR type name, while the entity type honours
        /// redirection.
        /// </summary>
        protected CodabixEntityObjectTypeSchema(Type objectType)
            : base(CodabixEntityObjectTypeSchema.GetName(objectType), CodabixEntityObjectTypeSchema.GetType(objectType))
        {
            Guard.DenyNull(objectType, nameof(objectType), false);
            this.objectType = objectType;
            // Unlike Of, no redirection is applied here, so objectType itself must implement
            // ICodabixEntityObject.
            if (!typeof(ICodabixEntityObject).IsAssignableFrom(this.objectType))
            {
                throw new ArgumentException();
            }
            this.attribute = this.objectType.GetCustomAttribute<CodabixEntityAttribute>();
            this.bindingAttribute = this.objectType.GetCustomAttribute<CodabixEntityBindingAttribute>();
            this.historyAttribute = this.objectType.GetCustomAttribute<CodabixEntityHistoryAttribute>();
            this.identifierAttribute = this.objectType.GetCustomAttribute<CodabixEntityIdentifierAttribute>();
            this.operationAccessAttribute = this.objectType.GetCustomAttribute<CodabixEntityOperationAccessAttribute>();
            this.resourcesAttribute = this.objectType.GetCustomAttribute<CodabixEntityResourcesAttribute>();
            this.readAccessAttribute = this.objectType.GetCustomAttribute<CodabixEntityReadAccessAttribute>();
            this.writeAccessAttribute = this.objectType.GetCustomAttribute<CodabixEntityWriteAccessAttribute>();
            // Both lookups include non-public instance constructors, so entity types may hide
            // their constructors.
            this.implicitConstructor = this.objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, CodabixEntityObjectTypeSchema.ConstructorBinder, System.Type.EmptyTypes, CodabixEntityObjectTypeSchema.ConstructorModifiers);
            this.explicitConstructor = this.objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, CodabixEntityObjectTypeSchema.ConstructorBinder, CodabixEntityObjectTypeSchema.IdentifierConstructorParameters, CodabixEntityObjectTypeSchema.ConstructorModifiers);
        }

        public static ICodabixEntityObjectTypeSchema Of<T>()
            where T : ICodabixEntityObject
        {
            return CodabixEntityObjectTypeSchema.Of(typeof(T));
        }

        /// <summary>
        /// Resolves the schema for a type. Redirection is followed only one step: if A carries
        /// [CodabixEntityType(typeof(B))], B's schema is returned and cached under B, and a later
        /// Of(B) returns the same instance.
        /// </summary>
        public static ICodabixEntityObjectTypeSchema Of(Type type)
        {
            Guard.DenyNull(type, nameof(type), false);
            var sch = (ICodabixEntityObjectTypeSchema)null;
            var att = type.GetCustomAttribute<CodabixEntityTypeAttribute>();
            if (att != null)
            {
                type = att.Type;
            }
            // A redirection target that does not implement ICodabixEntityObject is rejected here
            // as well.
            if (!typeof(ICodabixEntityObject).IsAssignableFrom(type))
            {
                throw new ArgumentException();
            }
            // Lookup and creation share one lock, so no type is ever built twice or added twice,
            // which would make Dictionary.Add throw.
            lock (schemaCacheLock)
            {
                if (CodabixEntityObjectTypeSchema.schemaCache.ContainsKey(type))
                {
                    sch = CodabixEntityObjectTypeSchema.schemaCache[type];
                }
                else
                {
                    // The schema is created through the generic subclass closed over the type; the
                    // cast fails if that subclass does not derive from this class.
                    sch = (CodabixEntityObjectTypeSchema)Activator.CreateInstance(typeof(CodabixEntityObjectTypeSchema<>).MakeGenericType(type));
                    CodabixEntityObjectTypeSchema.schemaCache.Add(type, sch);
                }
            }
            return sch;
        }

        private static String GetName(Type objectType)
        {
            Guard.DenyNull(objectType, nameof(objectType), false);
            return objectType.Name;
        }

        /// <summary>
        /// Applies the same single-step redirection as Of, so the entity type passed to the base
        /// constructor matches the type the schema is cached under.
        /// </summary>
        private static CodabixEntityType GetType(Type objectType)
        {
            Guard.DenyNull(objectType, nameof(objectType), false);
            var att = objectType.GetCustomAttribute<CodabixEntityTypeAttribute>();
            if (att != null)
            {
                objectType = att.Type;
            }
            return CodabixEntityType.GetType(objectType);
        }

        /// <summary>
        /// Without an identifier the parameterless constructor is used. With one, the Guid
        /// constructor is preferred, then the parameterless constructor wrapped by
        /// CodabixEntity.Activate with that identifier. Every other case, such as no identifier
        /// with only a Guid constructor, falls to the base implementation.
        /// </summary>
        public override ICodabixEntity CreateEntity(Guid? identifier)
        {
            try
            {
                if (!identifier.HasValue && this.implicitConstructor != null)
                {
                    return (ICodabixEntity)this.implicitConstructor.Invoke(new Object[0]);
                }
                else if (identifier.HasValue && this.explicitConstructor != null)
                {
                    return (ICodabixEntity)this.explicitConstructor.Invoke(new Object[] { identifier.Value });
                }
                else if (identifier.HasValue && this.implicitConstructor != null)
                {
                    return CodabixEntity.Activate(identifier.Value, () => (ICodabixEntity)this.implicitConstructor.Invoke(new Object[0]));
                }
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps constructor exceptions in TargetInvocationException; rethrowing
                // the inner exception through ExceptionDispatchInfo gives callers the original
                // exception with its stack trace.
                var inner = ex.InnerException ?? ex;
                ExceptionDispatchInfo.Throw(inner);
                // Never reached, because Throw always throws; it lets the catch block end without
                // returning a value.
                throw;
            }
            return base.CreateEntity(identifier);
        }

        IEnumerable<ResourceManager> ICodabixEntityResourceContainer.GetManagers()
        {
            // Yields at most one manager, and none when there is no resources attribute or it
            // names no type.
            var type = this.resourcesAttribute?.Type;
            if (type != null)
            {
                yield return ResourceResolver.ResolveManager(type);
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// An iterator, so the reflection runs again on every enumeration. The order is inherited
        /// members, then the collection element member, then properties, then methods. A nested
        /// entity type resolved through Of may be built by this call under the cache lock.
        /// </summary>
        protected override IEnumerable<ICodabixEntityMemberSchema> GetMembersCore()
        {
            var members = this.GetMembers();
            for (var i = 0; i < members.Length; i++)
            {
                yield return members[i];
            }
            var identifierMember = this.GetIdentifierMember();
            if (identifierMember != null)
            {
                yield return identifierMember;
            }
            // Public and non-public instance properties are scanned, including inherited public
            // ones.
            var properties = this.objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty);
            for (var i = 0; i < properties.Length; i++)
            {
                var property = properties[i];
                var propertyAttribute = property.GetCustomAttribute<CodabixEntityAttribute>();
                // A property becomes a member only when it carries CodabixEntityAttribute without
                // Exclude.
                if (propertyAttribute != null && !propertyAttribute.Exclude)
                {
                    var name = propertyAttribute.Name ?? property.Name;
                    var type = property.PropertyType;
                    // A redirection on the property wins over one on the property's type.
                    var typeAttribute = property.GetCustomAttribute<CodabixEntityTypeAttribute>() ?? type.GetCustomAttribute<CodabixEntityTypeAttribute>();
                    if (typeAttribute != null)
                    {
                        type = typeAttribute.Type;
                    }
                    var typeNameAttribute = type.GetCustomAttribute<CodabixEntityAttribute>();
                    if (typeNameAttribute != null)
                    {
                        // An explicit property name wins, then the target type's entity name, then
                        // the CLR property name. With no property name and a target named
                        // "Sensor", the member is called "Sensor".
                        name = propertyAttribute.Name ?? typeNameAttribute.Name ?? name;
                    }
                    // Properties always map to single-valued members.
                    yield return this.GetMember(type, name, property, CodabixEntityMemberQuantity.Once);
                }
            }
            // Methods follow the same opt-in rule as properties: attributed, not excluded, with
            // the attribute name or else the method name.
            var methods = this.objectType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
            for (var i = 0; i < methods.Length; i++)
            {
                var method = methods[i];
                var methodAttribute = method.GetCustomAttribute<CodabixEntityAttribute>();
                if (methodAttribute != null && !methodAttribute.Exclude)
                {
                    var name = methodAttribute.Name ?? method.Name;
                    yield return this.GetMember(name, method);
                }
            }
        }

        /// <summary>
        /// For enumerable object types this walks the base chain to the first generic type and
        /// takes its first generic argument that implements ICodabixEntityObject. For example, a
        /// class deriving from List&lt;Sensor&gt; yields an unbound member "Value" of type Sensor.
        /// The walk stops at the first generic type even when none of its arguments match, and then
        /// no member is returned.
        /// </summary>
        private ICodabixEntityMemberSchema GetIdentifierMember()
        {
            var m = (ICodabixEntityMemberSchema)null;
            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(this.objectType))
            {
                var type = this.objectType;
                while (type != null)
                {
                    if (type.IsGenericType)
                    {
                        var types = type.GetGenericArguments();
                        type = null;
                        for (var i = 0; i < types.Length; i++)
                        {
                            if (typeof(ICodabixEntityObject).IsAssignableFrom(types[i]))
                            {
                                type = types[i];
                                break;
                            }
                        }
                        break;
                    }
                    type = type.BaseType;
                }
                if (type != null)
                {
                    // The element type is passed as the member info, which is non-null, so the
                    // type-backed object member schema is chosen.
                    m = this.GetMember(type, "Value", type, CodabixEntityMemberQuantity.Unbound);
                }
            }
            return m;
        }

        /// <summary>
        /// Two tests choose among four schema classes: whether the type is an entity object, which
        /// decides object versus value member, and whether reflection info is supplied. Entity
        /// object types are resolved through Of, so nested schemas share the cache.
        /// </summary>
        private ICodabixEntityMemberSchema GetMember(Type type, String name, MemberInfo member, CodabixEntityMemberQuantity quantity)
        {
            var schema = (ICodabixEntityMemberSchema)null;
            if (typeof(ICodabixEntityObject).IsAssignableFrom(type))
            {
                if (member == null)
                {
                    schema = new CodabixEntityObjectMemberSchema(this, CodabixEntityObjectTypeSchema.Of(type), name, quantity);
                }
                else
                {
                    schema = new CodabixEntityObjectTypeMemberSchema(this, CodabixEntityObjectTypeSchema.Of(type), name, member, quantity);
                }
            }
            else
            {
                if (member == null)
                {
                    schema = new CodabixEntityValueMemberSchema(this, type, name);
                }
                else
                {
                    schema = new CodabixEntityValueTypeMemberSchema(this, type, name, member);
                }
            }
            return schema;
        }

        /// <summary>
        /// With a method, parameters come from its reflection info; without one, a schema with no
        /// parameters is built, using the name for both of its name arguments.
        /// </summary>
        private ICodabixEntityMemberSchema GetMember(String name, MethodInfo method)
        {
            ICodabixEntityMethodMemberSchema schema;
            if (method == null)
            {
                schema = new CodabixEntityMethodMemberSchema(this, name, name, new ICodabixEntityParameterSchema[0]);
            }
            else
            {
                schema = new CodabixEntityMethodTypeMemberSchema(this, name, method);
            }
            return schema;
        }

        #endregion
    }
}
