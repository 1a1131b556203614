/*
 * Builds the schema for a method parameter whose value is described by a reflected .NET type. The
 * constructor reads every entity attribute once from the parameter and once from the type, and
 * caches them in fields that are never reassigned. Each overridden property then resolves its
 * setting in the same order: the attribute on the parameter, then the same attribute on the type,
 * then the base schema's value. Display texts try localized resources through GetText first. The
 * resource-container members supply the name, path, parent and resource managers that this lookup
 * draws on.
 */
namespace Codabix.EntityModel.Schema
{
    using Codabix;
    using Codabix.Extensions;
    using Codabix.Logging;
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Resources;
    using Lorvirix;
    using Lorvirix.IO;
    using Lorvirix.Resources;

    /// <summary>
    /// Schema for a value-type method parameter that also reports its reflection target and acts as
    /// a resource container, so localized text can be found for it.
    /// </summary>
    public class CodabixEntityValueTypeParameterSchema : CodabixEntityValueParameterSchema, ICodabixEntityReflectionSchema, ICodabixEntityResourceContainer
    {
        #region Fields

        /// <summary>
        /// Attributes placed on the parameter itself. Each is null when the parameter does not
        /// carry that attribute, and any non-null value overrides the matching type-level attribute
        /// below.
        /// </summary>
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityAttribute                parameterEntity;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityBindingAttribute         parameterBinding;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityHistoryAttribute         parameterHistory;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityIdentifierAttribute      parameterIdentifier;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityOperationAccessAttribute parameterOperationAccess;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityReadAccessAttribute      parameterReadAccess;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityResourcesAttribute       parameterResources;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityWriteAccessAttribute     parameterWriteAccess;

        /// <summary>
        /// Attributes placed on the parameter's type. They are consulted only when the
        /// parameter-level counterpart is null or yields null.
        /// </summary>
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityAttribute                typeEntity;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityBindingAttribute         typeBinding;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityHistoryAttribute         typeHistory;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityIdentifierAttribute      typeIdentifier;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityOperationAccessAttribute typeOperationAccess;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityReadAccessAttribute      typeReadAccess;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityResourcesAttribute       typeResources;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private CodabixEntityWriteAccessAttribute     typeWriteAccess;

        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private Type                                  reflectedType;
        [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
        private ParameterInfo                         parameter;

        #endregion
        #region Construction

        /// <summary>
        /// Base constructor arguments are evaluated before this body runs. So GetName's null check
        /// on type and the CodabixEntityType lookup both happen before target is checked here.
        /// </summary>
        public CodabixEntityValueTypeParameterSchema( ICodabixEntityMethodMemberSchema owner, Type type, String name, CodabixNodeArgumentDirection direction, ParameterInfo target )
            : base( owner, CodabixEntityValueTypeParameterSchema.GetName(type), CodabixEntityType.GetType( target, type, null, type ), name, direction )
        {
            Guard.DenyNull( target, aa.mo(111053666) );

            this.parameter = target;
            this.reflectedType = type;
            this.parameterEntity = this.parameter.GetCustomAttribute<CodabixEntityAttribute>();
            this.parameterBinding = this.parameter.GetCustomAttribute<CodabixEntityBindingAttribute>();
            this.parameterHistory = this.parameter.GetCustomAttribute<CodabixEntityHistoryAttribute>();
            this.parameterIdentifier = this.parameter.GetCustomAttribute<CodabixEntityIdentifierAttribute>();
            this.parameterOperationAccess = this.parameter.GetCustomAttribute<CodabixEntityOperationAccessAttribute>();
            this.parameterReadAccess = this.parameter.GetCustomAttribute<CodabixEntityReadAccessAttribute>();
            this.parameterResources = this.parameter.GetCustomAttribute<CodabixEntityResourcesAttribute>();
            this.parameterWriteAccess = this.parameter.GetCustomAttribute<CodabixEntityWriteAccessAttribute>();
            
            this.typeEntity = this.reflectedType.GetCustomAttribute<CodabixEntityAttribute>();
            this.typeBinding = this.reflectedType.GetCustomAttribute<CodabixEntityBindingAttribute>();
            this.typeHistory = this.reflectedType.GetCustomAttribute<CodabixEntityHistoryAttribute>();
            this.typeIdentifier = this.reflectedType.GetCustomAttribute<CodabixEntityIdentifierAttribute>();
            this.typeOperationAccess = this.reflectedType.GetCustomAttribute<CodabixEntityOperationAccessAttribute>();
            this.typeReadAccess = this.reflectedType.GetCustomAttribute<CodabixEntityReadAccessAttribute>();
            this.typeResources = this.reflectedType.GetCustomAttribute<CodabixEntityResourcesAttribute>();
            this.typeWriteAccess = this.reflectedType.GetCustomAttribute<CodabixEntityWriteAccessAttribute>();

            // The default is resolved as follows: the attribute's DefaultValue first, then the C#
            // default declared on the parameter, then a fresh instance for non-class types (for
            // Int32 this is 0, which is not null), then the base value. A parameter declared with
            // a default of null does not stop the chain; it falls through to the next step.
            this.DefaultValue = this.parameterEntity?.DefaultValue
                                ?? (this.parameter.HasDefaultValue ? this.parameter.DefaultValue : null)
                                ?? (this.reflectedType.IsClass ? null : Activator.CreateInstance( this.reflectedType ))
                                ?? base.DefaultValue;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Parameter binding beats type binding, which beats the base mode; the other properties
        /// below follow the same precedence.
        /// </summary>
        public override CodabixEntityBindingMode BindingMode                                        => this.parameterBinding?.Mode ?? this.typeBinding?.Mode ?? base.BindingMode;
        /// <summary>
        /// Localized text found under a resource key wins over the attribute descriptions. Since ??
        /// skips only null, an empty attribute Description is still returned here.
        /// </summary>
        public override String                   Description                                        => this.GetText( aa.mo(111066176)) ?? this.parameterEntity?.Description ?? this.typeEntity?.Description ?? base.Description;
        /// <summary>
        /// GetText is called without a key here, in contrast to Description, which passes one.
        /// </summary>
        public override String                   DisplayName                                        => this.GetText() ?? this.parameterEntity?.DisplayName ?? this.typeEntity?.DisplayName ?? base.DisplayName;

        /// <summary>
        /// Unlike HasName, this ignores the base schema, and it treats empty strings as absent. As
        /// a result, Description can return an empty string while HasDescription is false.
        /// </summary>
        public override Boolean                  HasDescription                                     => !String.IsNullOrEmpty( this.GetText( aa.mo(111066176)) ) || !String.IsNullOrEmpty( this.parameterEntity?.Description ) || !String.IsNullOrEmpty( this.typeEntity?.Description );
        public override Boolean                  HasDisplayName                                     => !String.IsNullOrEmpty( this.GetText() ) || !String.IsNullOrEmpty( this.parameterEntity?.DisplayName ) || !String.IsNullOrEmpty( this.typeEntity?.DisplayName );
        /// <summary>
        /// These flags are true if either level's history attribute reports the setting; a missing
        /// attribute counts as false.
        /// </summary>
        public override Boolean                  HasHistoryInterval                                 => (this.parameterHistory?.HasInterval ?? false) || (this.typeHistory?.HasInterval ?? false);
        public override Boolean                  HasHistoryOptions                                  => this.parameterHistory != null || this.typeHistory != null;
        public override Boolean                  HasHistoryResolution                               => (this.parameterHistory?.HasResolution ?? false) || (this.typeHistory?.HasResolution ?? false);
        public override Boolean                  HasName                                            => !String.IsNullOrEmpty( this.parameterEntity?.Name ) || !String.IsNullOrEmpty( this.typeEntity?.Name ) || base.HasName;
        public override Boolean                  HasOperationAccess                                 => this.parameterOperationAccess != null || this.typeOperationAccess != null || base.HasOperationAccess;
        public override Boolean                  HasReadAccess                                      => this.parameterReadAccess != null || this.typeReadAccess != null || base.HasReadAccess;
        public override Boolean                  HasWriteAccess                                     => this.parameterWriteAccess != null || this.typeWriteAccess != null || base.HasWriteAccess;

        public override Int32?                   HistoryInterval                                    => this.parameterHistory?.Interval ?? this.typeHistory?.Interval ?? base.HistoryInterval;
        /// <summary>
        /// Without any history attribute the options start as Inactive. If the resolved value
        /// equals the enum's zero value, the base options are returned instead, so no attribute can
        /// make this property yield the zero value.
        /// </summary>
        public override CodabixNodeHistoryOptions HistoryOptions                                    => (this.parameterHistory?.Options ?? this.typeHistory?.Options ?? CodabixNodeHistoryOptions.Inactive) is var b && b == default(CodabixNodeHistoryOptions) ? base.HistoryOptions : b;
        public override Double?                  HistoryResolution                                  => this.parameterHistory?.Resolution ?? this.typeHistory?.Resolution ?? base.HistoryResolution;
        public override Guid                     Identifier                                         => this.parameterIdentifier?.Value ?? this.typeIdentifier?.Value ?? base.Identifier;
        /// <summary>
        /// Falls back to CodabixEntityKeyType.Name rather than to the base schema when neither
        /// attribute supplies a key type.
        /// </summary>
        public override CodabixEntityKeyType      KeyType                                            => this.parameterEntity?.KeyTypeValue ?? this.typeEntity?.KeyTypeValue ?? CodabixEntityKeyType.Name;
        /// <summary>
        /// The resource name comes from the resources attribute at parameter level, then type
        /// level, and otherwise defaults to this schema's own Name.
        /// </summary>
        String ICodabixEntityResourceContainer.Name                                                 => this.parameterResources?.Name ?? this.typeResources?.Name ?? this.Name;
        public override CodabixNodeOperationAccess OperationAccess                                  => this.parameterOperationAccess?.Access ?? this.typeOperationAccess?.Access ?? base.OperationAccess;
        public override Int32                    Order                                              => this.parameterEntity?.Order ?? this.typeEntity?.Order ?? base.Order;
        String ICodabixEntityResourceContainer.Path                                                 => this.GetPath();
        /// <summary>
        /// Is null when the owner is not itself a resource container, which ends any walk up the
        /// parent chain.
        /// </summary>
        ICodabixEntityResourceContainer ICodabixEntityResourceContainer.Parent                      => this.Owner as ICodabixEntityResourceContainer;
        public override CodabixNodePropertyAccess ReadAccess                                        => this.parameterReadAccess?.Access ?? this.typeReadAccess?.Access ?? base.ReadAccess;
        /// <summary>
        /// Exposes the ParameterInfo so callers can read further attributes from the same source
        /// the constructor used.
        /// </summary>
        public ICustomAttributeProvider          Target                                             => this.parameter;

        public Type                              ReflectedType                                      => this.reflectedType;

        public override CodabixNodePropertyAccess WriteAccess                                       => this.parameterWriteAccess?.Access ?? this.typeWriteAccess?.Access ?? base.WriteAccess;

        #endregion
        #region Methods

        /// <summary>
        /// Static because it is called in the base constructor argument list, where no instance
        /// exists yet; it supplies the type's simple name to the base schema.
        /// </summary>
        private static String GetName( Type type )
        {
            Guard.DenyNull( type, aa.mo(111058327));

            return type.Name;
        }

        /// <summary>
        /// Yields zero, one or two managers: the type-level resources first, then the
        /// parameter-level resources. Each is resolved on every enumeration rather than cached.
        /// </summary>
        IEnumerable<ResourceManager> ICodabixEntityResourceContainer.GetManagers()
        {
            if( this.typeResources?.Type is { } typeResourcesType )
                yield return ResourceResolver.ResolveManager(typeResourcesType);

            if( this.parameterResources?.Type is { } parameterResourcesType )
                yield return ResourceResolver.ResolveManager(parameterResourcesType);
        }
    }

    #endregion
}
