/*
 * Builds the schema of an entity method from its reflected MethodInfo. The constructor reads each
 * supported attribute off the method once and keeps it in a field. The overriding properties then
 * prefer that attribute's value and fall back to the base member schema when the attribute is
 * absent. Display name and description are looked up first in localized resources, then in the
 * attribute, then in the base. GetParametersCore walks the declared parameters plus the return
 * parameter, keeps those carrying CodabixEntityAttribute, and resolves each one's name, type and
 * direction before CreateParameterSchema picks the matching parameter schema class.
 */
using Lorvirix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

using Lorvirix.Resources;

namespace Codabix.EntityModel.Schema
{
    public class CodabixEntityMethodTypeMemberSchema : CodabixEntityMethodMemberSchema, ICodabixEntityReflectionSchema, ICodabixEntityResourceContainer
    {
        /// <summary>
        /// The attribute fields below are filled once in the constructor and stay null when the
        /// method lacks that attribute, so every property that reads one checks it for null first.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityAttribute? attribute;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityBindingAttribute? bindingAttribute;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityHistoryAttribute? historyAttribute;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityIdentifierAttribute? identifierAttribute;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityOperationAccessAttribute? operationAccessAttribute;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityReadAccessAttribute? readAccessAttribute;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityResourcesAttribute? resourcesAttribute;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityWriteAccessAttribute? writeAccessAttribute;

        /// <summary>
        /// Holds the type that reflection reported the method through, as given by
        /// MethodInfo.ReflectedType; for an inherited method it can differ from the declaring type.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type reflectedType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MethodInfo targetMethodInfo;

        /// <summary>
        /// The name of the parameter that takes a method's return value when its attribute names none.
        /// </summary>
        public const string ReturnValueName = "ReturnValue";

        /// <summary>
        /// The base receives the method's own name and the supplied name as separate arguments;
        /// GetMethodName is evaluated before the base constructor runs, so its null check is the
        /// first to see a null target.
        /// </summary>
        public CodabixEntityMethodTypeMemberSchema(
            ICodabixEntityObjectTypeSchema owner,
            string name,
            MethodInfo target)
            : base(
                  owner,
                  GetMethodName(target),
                  name)
        {
            // Argumentprüfung
            Guard.DenyNull(target);

            // Zuweisen
            this.targetMethodInfo = target;
            this.reflectedType = target.ReflectedType;

            // Datenbankattribut
            this.attribute =
                targetMethodInfo
                .GetCustomAttribute<CodabixEntityAttribute>();

            // Datenbindungsattribut
            this.bindingAttribute =
                targetMethodInfo
                .GetCustomAttribute<CodabixEntityBindingAttribute>();

            // Verlaufsattribut
            this.historyAttribute =
                targetMethodInfo
                .GetCustomAttribute<CodabixEntityHistoryAttribute>();

            // Identitätsattribut
            this.identifierAttribute =
                targetMethodInfo
                .GetCustomAttribute<CodabixEntityIdentifierAttribute>();

            // Operationszugriffsbeschränkungsattribut
            this.operationAccessAttribute =
                targetMethodInfo
                .GetCustomAttribute<CodabixEntityOperationAccessAttribute>();

            // Lesezugriffsbeschränkungsattribut
            this.readAccessAttribute =
                targetMethodInfo
                .GetCustomAttribute<CodabixEntityReadAccessAttribute>();

            // Ressourcenattribut
            this.resourcesAttribute =
                targetMethodInfo
                .GetCustomAttribute<CodabixEntityResourcesAttribute>();

            // Schreibzugriffsbeschränkungsattribut
            this.writeAccessAttribute =
                targetMethodInfo
                .GetCustomAttribute<CodabixEntityWriteAccessAttribute>();
        }

        /// <summary>
        /// An explicit binding attribute wins; without one the base binding mode applies.
        /// </summary>
        public override CodabixEntityBindingMode BindingMode
        {
            get
            {
                if (this.bindingAttribute is not null)
                {
                    return this.bindingAttribute.Mode;
                }
                else
                {
                    return base.BindingMode;
                }
            }
        }

        /// <summary>
        /// The lookup order is the localized resource under the key Description, then the entity
        /// attribute's description, then the base; only null moves to the next step, so an empty
        /// string from an earlier step is returned as is.
        /// </summary>
        public override string Description
        {
            get
            {
                // Localized description
                var result =
                    this.ResolveResource(
                        "Description");

                // Overridden by attribute
                if (result is null)
                {
                    result =
                        this.attribute?.Description;
                }

                // Overridden by base
                if (result is null)
                {
                    result =
                        base.Description;
                }

                // Return final result
                return result;
            }
        }

        /// <summary>
        /// This follows the same resource, attribute, base order as Description, with the localized
        /// value coming from ResolveDisplayName.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // Localized display name
                var result =
                    this.ResolveDisplayName();

                // Overridden by attribute
                if (result is null)
                {
                    result =
                        this.attribute?.DisplayName;
                }

                // Overridden by base
                if (result is null)
                {
                    result =
                        base.DisplayName;
                }

                // Return final result
                return result;
            }
        }

        /// <summary>
        /// Unlike Description, empty strings count as missing here, and the base is never
        /// consulted, so this can report false while Description still returns a base value.
        /// </summary>
        public override bool HasDescription
        {
            get
            {
                // Localized description is given
                var lResult =
                    this.ResolveResource(
                        "Description");
                if (string.IsNullOrEmpty(
                        lResult) == false)
                {
                    return true;
                }

                // Attribute is present and have description
                var attrResult =
                    this.attribute?.Description;
                if (string.IsNullOrEmpty(
                        attrResult) == false)
                {
                    return true;
                }

                // No description available
                return false;
            }
        }

        /// <summary>
        /// Like HasDescription, this treats empty strings as absent and ignores the base display
        /// name.
        /// </summary>
        public override bool HasDisplayName
        {
            get
            {
                // Localized display name is given
                var lResult =
                    this.ResolveDisplayName();
                if (string.IsNullOrEmpty(
                        lResult) == false)
                {
                    return true;
                }

                // Attribute is present and have display name
                var attrResult =
                    this.attribute?.DisplayName;
                if (string.IsNullOrEmpty(
                        attrResult) == false)
                {
                    return true;
                }

                // No display name available
                return false;
            }
        }

        /// <summary>
        /// Only the history attribute is asked here; without one the result is false even when
        /// HistoryInterval returns a value from the base.
        /// </summary>
        public override bool HasHistoryInterval
        {
            get
            {
                if (this.historyAttribute is not null)
                {
                    return this.historyAttribute.HasInterval;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// This is true as soon as a history attribute is present, whatever its Options value is.
        /// </summary>
        public override bool HasHistoryOptions
        {
            get
            {
                return 
                    this.historyAttribute is not null;
            }
        }

        public override bool HasHistoryResolution
        {
            get
            {
                if (this.historyAttribute is not null)
                {
                    return this.historyAttribute.HasResolution;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// An attribute name that is null or empty counts as absent and defers to the base.
        /// </summary>
        public override bool HasName
        {
            get
            {
                var name = this.attribute?.Name;
                if (string.IsNullOrEmpty(name))
                    return base.HasName;
                else
                    return true;
            }
        }

        /// <summary>
        /// Any operation access attribute counts as a local setting, whatever its Access value;
        /// without one the base decides.
        /// </summary>
        public override bool HasOperationAccess
        {
            get
            {
                if (this.operationAccessAttribute is null)
                    return base.HasOperationAccess;
                else
                    return true;
            }
        }

        public override bool HasReadAccess
        {
            get
            {
                if (this.readAccessAttribute is null)
                    return base.HasReadAccess;
                else
                    return true;
            }
        }

        public override bool HasWriteAccess
        {
            get
            {
                if (this.writeAccessAttribute is null)
                    return base.HasWriteAccess;
                else
                    return true;
            }
        }

        /// <summary>
        /// With a history attribute present, its Interval is returned as is, even when null; only a
        /// missing attribute defers to the base.
        /// </summary>
        public override int? HistoryInterval
        {
            get
            {
                if (this.historyAttribute is not null)
                {
                    return this.historyAttribute.Interval;
                }
                else
                {
                    return base.HistoryInterval;
                }
            }
        }

        /// <summary>
        /// Inactive is treated as unset. A missing attribute and an attribute whose Options is
        /// Inactive both fall through to the base, so an attribute cannot force Inactive over an
        /// active base value.
        /// </summary>
        public override CodabixNodeHistoryOptions HistoryOptions
        {
            get
            {
                var result = historyAttribute?.Options ?? CodabixNodeHistoryOptions.Inactive;
                if (result == CodabixNodeHistoryOptions.Inactive)
                    result = base.HistoryOptions;
                return result;
            }
        }

        public override double? HistoryResolution
        {
            get
            {
                if (this.historyAttribute is not null)
                {
                    return this.historyAttribute.Resolution;
                }
                else
                {
                    return base.HistoryResolution;
                }
            }
        }

        /// <summary>
        /// An identifier attribute fixes the Guid; otherwise the base supplies it.
        /// </summary>
        public override Guid Identifier
        {
            get
            {
                if (this.identifierAttribute is not null)
                {
                    return this.identifierAttribute.Value;
                }
                else
                {
                    return base.Identifier;
                }
            }
        }

        /// <summary>
        /// This does not defer to the base: without an entity attribute the key type is Name.
        /// </summary>
        public override CodabixEntityKeyType KeyType
        {
            get
            {
                return
                    this
                    .attribute
                    ?.KeyTypeValue
                    ?? CodabixEntityKeyType.Name;
            }
        }

        /// <summary>
        /// A name given by the resources attribute replaces the member name for resource lookups.
        /// </summary>
        string? ICodabixEntityResourceContainer.Name
        {
            get
            {
                return
                    this.resourcesAttribute?.Name
                    ?? this.Name;
            }
        }

        public override CodabixNodeOperationAccess OperationAccess
        {
            get
            {
                // Liegt ein lokaler Zugriffsmodus vor, so wird dieser übernommen.
                if (this.operationAccessAttribute is not null)
                    return
                        this.operationAccessAttribute.Access;
                else
                    return
                        base.OperationAccess;
            }
        }

        /// <summary>
        /// When an entity attribute is present, its Order is used even if it was never set
        /// explicitly.
        /// </summary>
        public override int Order
        {
            get
            {
                if (attribute is not null)
                {
                    return
                        this.attribute.Order;
                }
                else
                {
                    return
                        base.Order;
                }
            }
        }

        string? ICodabixEntityResourceContainer.Path
        {
            get
            {
                return this.ResolvePath();
            }
        }

        /// <summary>
        /// Resource lookups climb to the owner only when the owner is itself a resource container;
        /// otherwise the chain ends here with null.
        /// </summary>
        ICodabixEntityResourceContainer? ICodabixEntityResourceContainer.Parent
        {
            get
            {
                return this.Owner as ICodabixEntityResourceContainer;
            }
        }

        public override CodabixNodePropertyAccess ReadAccess
        {
            get
            {
                // Liegt ein lokaler Zugriffsmodus vor, so wird dieser übernommen.
                if (this.readAccessAttribute is not null)
                    return
                        this.readAccessAttribute.Access;
                else
                    return
                        base.ReadAccess;
            }
        }

        public Type ReflectedType
        {
            get
            {
                return
                    this.reflectedType;
            }
        }

        /// <summary>
        /// This exposes the MethodInfo as an attribute provider, so callers can read further
        /// attributes from the same method.
        /// </summary>
        public ICustomAttributeProvider Target
        {
            get
            {
                return targetMethodInfo;
            }
        }

        public override CodabixNodePropertyAccess WriteAccess
        {
            get
            {
                // Liegt ein lokaler Zugriffsmodus vor, so wird dieser übernommen.
                if (this.writeAccessAttribute is not null)
                    return
                        this.writeAccessAttribute.Access;
                else
                    return
                        base.WriteAccess;
            }
        }

        /// <summary>
        /// The method is static so that it can run inside the constructor's base call, before the
        /// instance exists.
        /// </summary>
        private static string GetMethodName(
            MethodInfo target)
        {
            // Argumentprüfung
            Guard.DenyNull(target);

            // Ermitteln
            return
                target.Name;
        }

        /// <summary>
        /// This yields at most one manager, for the type named by the resources attribute; with no
        /// attribute or no type the sequence is empty.
        /// </summary>
        IEnumerable<ResourceManager> ICodabixEntityResourceContainer.GetManagers()
        {
            var resourcesType =
                this.resourcesAttribute?.Type;
            if (resourcesType is not null)
            {
                yield
                    return
                        ResourceResolver.ResolveManager(resourcesType);
            }
        }

        /// <summary>
        /// The parameters are produced lazily and in order: declared parameters first, then the
        /// return value. Each yielded schema has its name, effective type and output flag already
        /// resolved.
        /// </summary>
        protected override IEnumerable<ICodabixEntityParameterSchema>
            GetParametersCore()
        {
            // Alle Parameter laden
            var parameters = targetMethodInfo.GetParameters();
            // The return parameter reports Position -1, and later steps use that value to name it
            // and to make it an output.
            var returnParameter = targetMethodInfo.ReturnParameter;
            if (returnParameter is not null)
            {
                parameters =
                    parameters
                    .Concat(new[] { returnParameter })
                    .ToArray();
            }

            // Alle Parameter durchwandern
            foreach (var parameter in parameters)
            {
                // Attribut laden
                var attribute =
                    parameter
                    .GetCustomAttribute<CodabixEntityAttribute>();
                // Parameters without CodabixEntityAttribute are left out of the schema, so a
                // method where no parameter has the attribute yields nothing.
                if (attribute is null) continue;

                // Fallback with special-cased database naming for return value
                var fallback =
                    default(string);
                // Example: for int Sum(int a, int b) whose return value carries the attribute
                // without a name, the return value becomes ReturnValue while a keeps the name a.
                if (parameter.Position == -1)
                {
                        fallback =
                            ReturnValueName;
                }
                fallback ??=
                    parameter.Name;

                // Name ermitteln
                var name =
                    attribute.Name
                    ?? fallback;

                // Datentyp 
                var type = 
                    parameter.ParameterType;

                // Output-Parameter-Typ ermitteln
                var typeAttribute =
                    parameter
                    .GetCustomAttribute<CodabixEntityTypeAttribute>();
                // A type attribute on the parameter takes precedence over one on the parameter's
                // type, and either one replaces the reflected type.
                typeAttribute ??=
                    type
                    .GetCustomAttribute<CodabixEntityTypeAttribute>();
                if (typeAttribute is not null)
                    type = typeAttribute.Type;

                // Von einem Parameter?
                bool? output = null;
                // A closed generic type built from CodabixEntityMethodOutputParameterValue<> marks
                // an output, and its type argument becomes the schema type. For example,
                // CodabixEntityMethodOutputParameterValue<double> becomes an output of double.
                if (type.IsGenericType
                    && !type.IsGenericTypeDefinition
                    && type.GetGenericTypeDefinition().IsAssignableTo(typeof(CodabixEntityMethodOutputParameterValue<>)))
                {
                    // Markieren...
                    output = true;

                    // Typ unter-ermitteln
                    type = type.GetGenericArguments()[0];
                }

                // Namen ggf. neu berechnen
                var typeDbAttribute =
                    type.GetCustomAttribute<CodabixEntityAttribute>();
                // An entity attribute on the resolved type can supply the name only when the
                // parameter's own attribute names none. The order is parameter attribute, then
                // type attribute, then the fallback.
                if (typeDbAttribute is not null)
                    name = attribute.Name ?? typeDbAttribute.Name ?? name;

                // Element zurückgeben
                yield
                    return
                        this.CreateParameterSchema(
                            type: type,
                            name,
                            output,
                            parameterInfo: parameter);
            }
        }

        /// <summary>
        /// The direction is Output when output is true, or when output is null and the parameter is
        /// out or is the return value; otherwise it is Input. Example: an out int parameter with no
        /// output flag gets Output, and a plain int gets Input.
        /// </summary>
        private ICodabixEntityParameterSchema CreateParameterSchema(
            Type type,
            string name,
            bool? output = null,
            ParameterInfo? parameterInfo = null)
        {
            // Direction ermitteln
            CodabixNodeArgumentDirection direction = CodabixNodeArgumentDirection.Input;
            if ((output == true)
                || (output == null
                    && (parameterInfo.IsOut
                        || parameterInfo.Position == -1)))
            {
                direction = CodabixNodeArgumentDirection.Output;
            }

            // Objectparameter?
            ICodabixEntityParameterSchema schema;
            // Types implementing ICodabixEntityObject get object parameter schemas built from
            // their object type schema, and all other types get value schemas. When a
            // ParameterInfo is given, the object variant receives that ParameterInfo instead of
            // the computed direction.
            if (typeof(ICodabixEntityObject).IsAssignableFrom(type))
            {
                if (parameterInfo is null)
                {
                    schema =
                        new CodabixEntityObjectParameterSchema(
                            this,
                            CodabixEntityObjectTypeSchema.Of(type),
                            name,
                            direction);
                }
                else
                {
                    schema =
                        new CodabixEntityObjectTypeParameterSchema(
                            this,
                            CodabixEntityObjectTypeSchema.Of(type),
                            name,
                            parameterInfo);
                }
            }
            else
            {
                if (parameterInfo is null)
                {
                    schema =
                        new CodabixEntityValueParameterSchema(
                            this,
                            type,
                            name,
                            direction);
                }
                else
                {
                    schema =
                        new CodabixEntityValueTypeParameterSchema(
                            this,
                            type,
                            name,
                            direction,
                            target: parameterInfo);
                }
            }

            // Rückgabe
            return schema;
        }
    }
}
