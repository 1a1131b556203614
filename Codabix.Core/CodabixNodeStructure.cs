/*
 * Holds a set of node properties in which every property except the two recursive-access flags
 * carries its own "was assigned" flag. This lets a caller tell a value deliberately set, even to
 * null, from one never touched. Two Of factories fill an instance, either from a live ICodabixNode
 * or from an entity-model object, and the entity path prefers per-node values over schema
 * defaults. Each public setter stores the value and raises its flag, each XxxIsSet property reads
 * that flag, and each ResetXxx method clears the value and flag together. Readers should check
 * XxxIsSet before trusting a getter, because an unset getter returns the type's default.
 */
using System;
using System.Text.Json;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Lorvirix;

namespace Codabix
{
    /// <summary>
    /// Each optional property is a public get/set pair, an XxxIsSet flag and a private
    /// OptionalValue field; several string setters also validate their input before storing it.
    /// </summary>
    public class CodabixNodeStructure
    {
        /// <summary>
        /// A mutable struct held directly in non-readonly fields, so calls such as
        /// this.name.SetValue(...) change the field in place. Copying one into a local and calling
        /// SetValue would only change the copy and leave the instance's flag untouched.
        /// </summary>
        private struct OptionalValue<T>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            bool hasValue;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            T value;

            /// <summary>
            /// True once SetValue has run and until Reset; it stays true when the stored value is
            /// null.
            /// </summary>
            public bool IsSet() => this.hasValue;

            /// <summary>
            /// Returns the stored value whether or not it was set, so an unset slot yields
            /// default(T): null for references and nullables, false for bool, zero for enums.
            /// </summary>
            [return: MaybeNull]
            public T GetValue() => this.value;

            /// <summary>
            /// Raises the flag for any value, including null, which is how an explicit null becomes
            /// distinguishable from "not assigned".
            /// </summary>
            public void SetValue( T value )
            {
                this.value = value;
                this.hasValue = true;
            }

            /// <summary>
            /// Clears both the flag and the value, so a later GetValue returns default(T) and no
            /// stale reference is kept.
            /// </summary>
            public void Reset()
            {
                this.hasValue = false;
                this.value = default;
            }
        }

        /// <summary>
        /// Backing slot for Guid, declared apart from its property further down; Guid? means a set
        /// slot may still hold null.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<Guid?> guid;
        /// <summary>
        /// Setting null still marks the identifier as set. Of(ICodabixNode) does exactly that when
        /// the node has no parent.
        /// </summary>
        public CodabixNodeQueryIdentifier ParentIdentifier
        {
            get => this.parentIdentifier.GetValue();
            set => this.parentIdentifier.SetValue( value );
        }
        public bool ParentIdentifierIsSet => this.parentIdentifier.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<CodabixNodeQueryIdentifier> parentIdentifier;
        public string Name
        {
            get => this.name.GetValue();
            set
            {
                // string.IsNormalized throws ArgumentException for a string with invalid Unicode
                // code points, so such a name is rejected before it is stored. The Boolean result
                // is discarded, and null skips the check and is stored as an explicit null.
                value?.IsNormalized();
                this.name.SetValue( value );
            }
        }
        public bool NameIsSet => this.name.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<string> name;
        /// <summary>
        /// Same validate-then-store pattern as Name: an invalid string throws, and null is accepted
        /// and marked as set.
        /// </summary>
        public string DisplayName
        {
            get => this.displayName.GetValue();
            set
            {
                value?.IsNormalized();
                this.displayName.SetValue( value );
            }
        }
        public bool DisplayNameIsSet => this.displayName.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<string> displayName;
        /// <summary>
        /// Uses the same IsNormalized check as Name, so a description with invalid code points
        /// throws before the flag changes.
        /// </summary>
        public string Description
        {
            get => this.description.GetValue();
            set
            {
                value?.IsNormalized();
                this.description.SetValue( value );
            }
        }
        public bool DescriptionIsSet => this.description.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<string> description;
        /// <summary>
        /// Reads and writes the guid slot declared above; assigning null marks it set with no
        /// identifier.
        /// </summary>
        public Guid? Guid
        {
            get => this.guid.GetValue();
            set => this.guid.SetValue( value );
        }
        public bool GuidIsSet => this.guid.IsSet();
        /// <summary>
        /// Location is validated like Name. Of(ICodabixNode) fills it, but Of(ICodabixEntity) never
        /// does, so it stays unset on the entity path.
        /// </summary>
        public string Location
        {
            get => this.location.GetValue();
            set
            {
                value?.IsNormalized();
                this.location.SetValue( value );
            }
        }
        public bool LocationIsSet => this.location.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<string> location;
        /// <summary>
        /// Typed as object and paired with PathType; both factories set Path and PathType together
        /// or not at all.
        /// </summary>
        public object Path
        {
            get => this.path.GetValue();
            set => this.path.SetValue( value );
        }
        public bool PathIsSet => this.path.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<object> path;
        /// <summary>
        /// Type descriptor for Path. In Of(ICodabixNode) a null node.PathType means neither Path
        /// nor PathType is set.
        /// </summary>
        public CodabixType PathType
        {
            get => this.pathType.GetValue();
            set => this.pathType.SetValue( value );
        }
        public bool PathTypeIsSet => this.pathType.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<CodabixType> pathType;
        /// <summary>
        /// MinValue, MaxValue, Hysteresis, ScalingFactor and ScalingOffset are nullable doubles, so
        /// a set slot may legitimately hold null.
        /// </summary>
        public double? MinValue
        {
            get => this.minValue.GetValue();
            set => this.minValue.SetValue( value );
        }
        public bool MinValueIsSet => this.minValue.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<double?> minValue;
        public double? MaxValue
        {
            get => this.maxValue.GetValue();
            set => this.maxValue.SetValue( value );
        }
        public bool MaxValueIsSet => this.maxValue.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<double?> maxValue;
        public double? Hysteresis
        {
            get => this.hysteresis.GetValue();
            set => this.hysteresis.SetValue( value );
        }
        public bool HysteresisIsSet => this.hysteresis.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<double?> hysteresis;
        public double? ScalingFactor
        {
            get => this.scalingFactor.GetValue();
            set => this.scalingFactor.SetValue( value );
        }
        public bool ScalingFactorIsSet => this.scalingFactor.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<double?> scalingFactor;
        public double? ScalingOffset
        {
            get => this.scalingOffset.GetValue();
            set => this.scalingOffset.SetValue( value );
        }
        public bool ScalingOffsetIsSet => this.scalingOffset.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<double?> scalingOffset;
        /// <summary>
        /// Unlike Name, Description and Location, Unit and Format store any string without the
        /// IsNormalized check.
        /// </summary>
        public string Unit
        {
            get => this.unit.GetValue();
            set => this.unit.SetValue( value );
        }
        public bool UnitIsSet => this.unit.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<string> unit;
        public string Format
        {
            get => this.format.GetValue();
            set => this.format.SetValue( value );
        }
        public bool FormatIsSet => this.format.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<string> format;
        /// <summary>
        /// The node kind; ValueType is only filled by the factories when this equals
        /// CodabixNodeType.Value.
        /// </summary>
        public CodabixNodeType Type
        {
            get => this.type.GetValue();
            set => this.type.SetValue( value );
        }
        public bool TypeIsSet => this.type.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<CodabixNodeType> type;
        /// <summary>
        /// Filled by the factories only for Value nodes whose value type is known. For other kinds
        /// it stays unset rather than set to null.
        /// </summary>
        public CodabixType ValueType
        {
            get => this.valueType.GetValue();
            set => this.valueType.SetValue( value );
        }
        public bool ValueTypeIsSet => this.valueType.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<CodabixType> valueType;
        /// <summary>
        /// The array reference passed in is stored as given. Neither factory sets Token, so it is
        /// only ever set by callers.
        /// </summary>
        public byte[] Token
        {
            get => this.token.GetValue();
            set => this.token.SetValue( value );
        }
        public bool TokenIsSet => this.token.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<byte[]> token;
        /// <summary>
        /// MaxValueAge and HistoryInterval are nullable ints; only Of(ICodabixNode) fills
        /// MaxValueAge.
        /// </summary>
        public int? MaxValueAge
        {
            get => this.maxValueAge.GetValue();
            set => this.maxValueAge.SetValue( value );
        }
        public bool MaxValueAgeIsSet => this.maxValueAge.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<int?> maxValueAge;
        public int? HistoryInterval
        {
            get => this.historyInterval.GetValue();
            set => this.historyInterval.SetValue( value );
        }
        public bool HistoryIntervalIsSet => this.historyInterval.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<int?> historyInterval;
        public CodabixNodeHistoryOptions HistoryOptions
        {
            get => this.historyOptions.GetValue();
            set => this.historyOptions.SetValue( value );
        }
        public bool HistoryOptionsIsSet => this.historyOptions.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<CodabixNodeHistoryOptions> historyOptions;
        public double? HistoryResolution
        {
            get => this.historyResolution.GetValue();
            set => this.historyResolution.SetValue( value );
        }
        public bool HistoryResolutionIsSet => this.historyResolution.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<double?> historyResolution;
        /// <summary>
        /// MaxHistoryValues and MaxHistoryAge are not filled by either factory.
        /// </summary>
        public long? MaxHistoryValues
        {
            get => this.maxHistoryValues.GetValue();
            set => this.maxHistoryValues.SetValue( value );
        }
        public bool MaxHistoryValuesIsSet => this.maxHistoryValues.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<long?> maxHistoryValues;
        public long? MaxHistoryAge
        {
            get => this.maxHistoryAge.GetValue();
            set => this.maxHistoryAge.SetValue( value );
        }
        public bool MaxHistoryAgeIsSet => this.maxHistoryAge.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<long?> maxHistoryAge;
        /// <summary>
        /// A non-nullable bool, so an unset slot reads false. Check IsReadOnlyIsSet to tell "not
        /// read-only" from "never assigned".
        /// </summary>
        public bool IsReadOnly
        {
            get => this.isReadOnly.GetValue();
            set => this.isReadOnly.SetValue( value );
        }
        public bool IsReadOnlyIsSet => this.isReadOnly.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<bool> isReadOnly;
        /// <summary>
        /// Operation and property access settings: the node factory always sets them, the entity
        /// factory only when the node or its schema declares them.
        /// </summary>
        public CodabixNodeOperationAccess OperationAccess
        {
            get => this.operationAccess.GetValue();
            set => this.operationAccess.SetValue( value );
        }
        public bool OperationAccessIsSet => this.operationAccess.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<CodabixNodeOperationAccess> operationAccess;
        public CodabixNodePropertyAccess ReadPropertyAccess
        {
            get => this.readPropertyAccess.GetValue();
            set => this.readPropertyAccess.SetValue( value );
        }
        public bool ReadPropertyAccessIsSet => this.readPropertyAccess.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<CodabixNodePropertyAccess> readPropertyAccess;
        public CodabixNodePropertyAccess WritePropertyAccess
        {
            get => this.writePropertyAccess.GetValue();
            set => this.writePropertyAccess.SetValue( value );
        }
        public bool WritePropertyAccessIsSet => this.writePropertyAccess.IsSet();
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OptionalValue<CodabixNodePropertyAccess> writePropertyAccess;
        /// <summary>
        /// A plain field with no set flag and no Reset method, so it always reads as a definite
        /// value, false unless assigned. Neither factory touches it.
        /// </summary>
        public bool ReadPropertyAccessIsRecursive
        {
            get => this.readPropertyAccessIsRecursive;
            set => this.readPropertyAccessIsRecursive = value;
        }
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool readPropertyAccessIsRecursive;
        /// <summary>
        /// Same as the read flag: no set flag or Reset method, and left false by both factories.
        /// </summary>
        public bool WritePropertyAccessIsRecursive
        {
            get => this.writePropertyAccessIsRecursive;
            set => this.writePropertyAccessIsRecursive = value;
        }
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool writePropertyAccessIsRecursive;

        /// <summary>
        /// Snapshots a live node by first passing it through Guard.DenyNull, then copying its
        /// properties. Most slots are set unconditionally, so they report IsSet even when the
        /// node's value is null; Path, PathType and ValueType are the conditional cases.
        /// </summary>
        public static CodabixNodeStructure Of( ICodabixNode node )
        {
            Guard.DenyNull( node, nameof( node ), false );

            CodabixNodeStructure result = new CodabixNodeStructure();

            // The node's Identifier.Global becomes the structure's Guid.
            result.guid.SetValue( node.Identifier.Global );

            result.historyInterval.SetValue( node.HistoryInterval );
            result.historyOptions.SetValue( node.HistoryOptions );
            result.historyResolution.SetValue( node.HistoryResolution );

            result.name.SetValue( node.Name );
            result.displayName.SetValue( node.DisplayName );
            result.description.SetValue( node.Description );
            result.type.SetValue( node.Type );
            // Path is copied only together with a non-null PathType, so a node without a path type
            // leaves both slots unset.
            if( node.PathType != null )
            {
                result.path.SetValue( node.Path );
                result.pathType.SetValue( node.PathType );
            }
            // Requires both a value type and a Value-kind node. For example, a folder-kind node
            // with a non-null ValueType still leaves ValueType unset.
            if( node.ValueType != null && node.Type == CodabixNodeType.Value )
            {
                result.valueType.SetValue( node.ValueType );
            }

            result.operationAccess.SetValue( node.OperationAccess );
            result.readPropertyAccess.SetValue( node.ReadPropertyAccess );
            result.writePropertyAccess.SetValue( node.WritePropertyAccess );

            result.format.SetValue( node.Format );
            result.hysteresis.SetValue( node.Hysteresis );
            result.isReadOnly.SetValue( node.IsReadOnly );
            result.location.SetValue( node.Location );
            result.maxValue.SetValue( node.MaxValue );
            result.maxValueAge.SetValue( node.MaxValueAge );
            result.minValue.SetValue( node.MinValue );
            // With no parent, Parent?.Identifier is null and the slot is set to null; otherwise
            // the parent's identifier is converted to a CodabixNodeQueryIdentifier.
            result.parentIdentifier.SetValue( (CodabixNodeQueryIdentifier)node.Parent?.Identifier );
            result.scalingFactor.SetValue( node.ScalingFactor );
            result.scalingOffset.SetValue( node.ScalingOffset );
            result.unit.SetValue( node.Unit );

            return result;
        }

        /// <summary>
        /// Builds a structure from an entity-model object, setting a slot only when the entity node
        /// or its schema declares that property. Token, location and the limit and scaling values
        /// are never filled here.
        /// </summary>
        public static CodabixNodeStructure Of( Codabix.EntityModel.ICodabixEntity entity )
        {
            Guard.DenyNull( entity, nameof( entity ), false );

            // When the entity is an object nested inside another object, the parent's member list
            // is searched for the member that holds this exact instance. The member then replaces
            // the entity, so its schema and per-node values drive the rest of the method.
            Codabix.EntityModel.ICodabixEntityObject entityObject = entity as Codabix.EntityModel.ICodabixEntityObject;
            if( entityObject != null && entityObject.Parent is Codabix.EntityModel.ICodabixEntityObject rootObject )
            {
                Codabix.EntityModel.CodabixEntityMemberCollection members =
                    rootObject.Members;

                int memberCount = members.Count;
                Codabix.EntityModel.ICodabixEntityObjectMember objectMember = null;
                // A linear scan over the parent's members that stops at the first one whose
                // Instance is the same reference as entity. If nothing matches, entity keeps its
                // original value.
                for( int i = 0; i < memberCount; ++i )
                {
                    // Members that are not object members give null here and cannot match, because
                    // entity itself is never null after the guard.
                    objectMember = members[i] as Codabix.EntityModel.ICodabixEntityObjectMember;
                    Codabix.EntityModel.ICodabixEntityObject member =
                        objectMember == null
                        ? null
                        : objectMember.Instance;

                    if( ReferenceEquals( member, entity ) )
                    {
                        entity = objectMember;
                        break;
                    }
                }
            }

            CodabixNodeStructure result = new CodabixNodeStructure();
            // The schema identifier wins. Only when it equals Guid.Empty does the entity's own
            // Identifier become the Guid.
            Guid identifier = entity.Schema.Identifier;
            if( identifier == System.Guid.Empty )
            {
                identifier = entity.Identifier;
            }
            result.guid.SetValue( identifier );

            // For the following properties a slot is set when either the entity node or its schema
            // declares the value. The stored value is the node's value unless it is null or there
            // is no node, in which case the schema value is used.
            Codabix.EntityModel.ICodabixEntityNode entityNode = entity as Codabix.EntityModel.ICodabixEntityNode;
            if( ( entityNode != null && entityNode.HasName ) || entity.Schema.HasName )
            {
                // For example, with no entity node and Schema.HasName true, Schema.Name is stored.
                // With a node whose Name is non-null, that node name wins even if the node's
                // HasName is false and only the schema declared a name.
                result.name.SetValue( entityNode?.Name ?? entity.Schema.Name );
            }
            if( ( entityNode != null && entityNode.HasDisplayName ) || entity.Schema.HasDisplayName )
            {
                result.displayName.SetValue( entityNode?.DisplayName ?? entity.Schema.DisplayName );
            }
            if( ( entityNode != null && entityNode.HasDescription ) || entity.Schema.HasDescription )
            {
                result.description.SetValue( entityNode?.Description ?? entity.Schema.Description );
            }
            if( ( entityNode != null && entityNode.HasHistoryInterval ) || entity.Schema.HasHistoryInterval )
            {
                result.historyInterval.SetValue( entityNode?.HistoryInterval ?? entity.Schema.HistoryInterval );
            }
            if( ( entityNode != null && entityNode.HasHistoryOptions ) || entity.Schema.HasHistoryOptions )
            {
                result.historyOptions.SetValue( entityNode?.HistoryOptions ?? entity.Schema.HistoryOptions );
            }
            if( ( entityNode != null && entityNode.HasHistoryResolution ) || entity.Schema.HasHistoryResolution )
            {
                result.historyResolution.SetValue( entityNode?.HistoryResolution ?? entity.Schema.HistoryResolution );
            }

            // The type comes from the node when one exists, otherwise from the schema, and drives
            // the NodeType, PathType and ValueType slots below.
            Codabix.EntityModel.CodabixEntityType entityType = entityNode?.Type ?? entity.Schema.Type;
            // Without an entity node the type is always set; with one, only when the node declares
            // HasType.
            if( entityNode?.HasType ?? true )
            {
                result.type.SetValue( entityType.NodeType );
            }
            // With a node, its HasPath or HasPathType flags decide; without one, a non-null schema
            // PathType does. Path is taken from the node, so with no node it is set to null while
            // PathType holds the schema's path type.
            if( ( entityNode?.HasPath ?? ( entityType.PathType != null ) ) || ( entityNode?.HasPathType ?? entityType.PathType != null ) )
            {
                result.path.SetValue( entityNode?.Path );
                result.pathType.SetValue( entityType.PathType );
            }
            // As in the node factory, ValueType is only set for Value-kind types. Without an
            // entity node, the schema type must also carry a non-null ValueType.
            if( ( entityNode?.HasValueType ?? ( entityType.ValueType != null ) ) && entityType.NodeType == CodabixNodeType.Value )
            {
                result.valueType.SetValue( entityType.ValueType );
            }

            // Access settings follow the same node-or-schema rule. Note that the schema members
            // are named ReadAccess and WriteAccess while the node members are ReadPropertyAccess
            // and WritePropertyAccess.
            if( ( entityNode != null && entityNode.HasOperationAccess ) || entity.Schema.HasOperationAccess )
            {
                result.operationAccess.SetValue( entityNode?.OperationAccess ?? entity.Schema.OperationAccess );
            }
            if( ( entityNode != null && entityNode.HasReadAccess ) || entity.Schema.HasReadAccess )
            {
                result.readPropertyAccess.SetValue( entityNode?.ReadPropertyAccess ?? entity.Schema.ReadAccess );
            }
            if( ( entityNode != null && entityNode.HasWriteAccess ) || entity.Schema.HasWriteAccess )
            {
                result.writePropertyAccess.SetValue( entityNode?.WritePropertyAccess ?? entity.Schema.WriteAccess );
            }

            return result;
        }

        /// <summary>
        /// Clears the Guid slot so GuidIsSet reads false, whatever value the factories or a setter
        /// stored.
        /// </summary>
        public void ResetGuid()
        {
            this.guid.Reset();
        }

        /// <summary>
        /// After this, ParentIdentifierIsSet is false even if a factory had stored a null parent.
        /// </summary>
        public void ResetParentIdentifier()
        {
            this.parentIdentifier.Reset();
        }

        /// <summary>
        /// Removes the name value and its flag; the next assignment through Name runs the
        /// IsNormalized check again.
        /// </summary>
        public void ResetName()
        {
            this.name.Reset();
        }

        public void ResetDisplayName()
        {
            this.displayName.Reset();
        }

        public void ResetDescription()
        {
            this.description.Reset();
        }

        public void ResetLocation()
        {
            this.location.Reset();
        }

        /// <summary>
        /// Path and PathType have separate reset methods, so clearing one leaves the other set; the
        /// factories only ever set them as a pair.
        /// </summary>
        public void ResetPath()
        {
            this.path.Reset();
        }

        public void ResetPathType()
        {
            this.pathType.Reset();
        }

        public void ResetMinValue()
        {
            this.minValue.Reset();
        }

        public void ResetMaxValue()
        {
            this.maxValue.Reset();
        }

        public void ResetHysteresis()
        {
            this.hysteresis.Reset();
        }

        public void ResetScalingFactor()
        {
            this.scalingFactor.Reset();
        }

        public void ResetScalingOffset()
        {
            this.scalingOffset.Reset();
        }

        public void ResetUnit()
        {
            this.unit.Reset();
        }

        public void ResetFormat()
        {
            this.format.Reset();
        }

        public void ResetType()
        {
            this.type.Reset();
        }

        /// <summary>
        /// Clears ValueType independently of Type; nothing here resets one when the other changes.
        /// </summary>
        public void ResetValueType()
        {
            this.valueType.Reset();
        }

        /// <summary>
        /// Drops the stored array reference along with the flag.
        /// </summary>
        public void ResetToken()
        {
            this.token.Reset();
        }

        public void ResetMaxValueAge()
        {
            this.maxValueAge.Reset();
        }

        public void ResetHistoryInterval()
        {
            this.historyInterval.Reset();
        }

        public void ResetHistoryOptions()
        {
            this.historyOptions.Reset();
        }

        public void ResetHistoryResolution()
        {
            this.historyResolution.Reset();
        }

        public void ResetMaxHistoryValues()
        {
            this.maxHistoryValues.Reset();
        }

        public void ResetMaxHistoryAge()
        {
            this.maxHistoryAge.Reset();
        }

        /// <summary>
        /// After this, IsReadOnly reads false and IsReadOnlyIsSet reads false, which is the only
        /// way to tell the two false states apart.
        /// </summary>
        public void ResetIsReadOnly()
        {
            this.isReadOnly.Reset();
        }

        public void ResetOperationAccess()
        {
            this.operationAccess.Reset();
        }

        public void ResetReadPropertyAccess()
        {
            this.readPropertyAccess.Reset();
        }

        /// <summary>
        /// Clears only the write access slot; WritePropertyAccessIsRecursive has no set flag and
        /// keeps its value.
        /// </summary>
        public void ResetWritePropertyAccess()
        {
            this.writePropertyAccess.Reset();
        }

    }
}
