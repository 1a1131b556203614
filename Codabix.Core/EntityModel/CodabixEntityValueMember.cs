/*
 * Holds one member value of an entity and keeps it in step with a server node. The value starts as
 * the schema default and is filled from the bound node by load and on binding. For a node property
 * it comes from a property of the owner's node; otherwise it comes from the node's value. Every
 * assignment raises ValueChanged, which marks the member Modified unless it is initializing.
 * SaveCore writes the value back to the node, and the nested binding subscribes to entity and node
 * change events according to the binding mode. `_valueState` is the value's own state; each load,
 * save and delete resets it to the base state after the base call.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Codabix.EntityModel.Schema;

namespace Codabix.EntityModel
{
    public partial class CodabixEntityValueMember : CodabixEntityMember, ICodabixEntityValueMember
    {
        [DebuggerBrowsable( DebuggerBrowsableState.Never)]
        private ICodabixEntityValueMemberSchema                                 _schema;
        [DebuggerBrowsable( DebuggerBrowsableState.Never)]
        private object                                                          _value;
        /// <summary>
        /// The value's own state, which State reports only while the base state is InSync.
        /// OnValueChanged sets it to Modified, and it is copied back from base.State after load,
        /// save and delete.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never)]
        private CodabixEntityState                                              _valueState;
        /// <summary>
        /// Backing delegate for ValueChanged; the custom accessors change it without locks.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never)]
        private EventHandler<ICodabixEntityValueMember, ValueChangedEventArgs>  _valueChanged;

        public CodabixEntityValueMember(ICodabixEntityValueMemberSchema schema) : base(schema, Guid.Empty)
        {
            _schema         = schema;
            // A new member holds the schema default and takes its initial value state from the
            // base entity.
            _value          = _schema.DefaultValue;
            _valueState     = base.State;
        }
        
        public CodabixEntityValueMember(ICodabixEntityValueMemberSchema schema, Guid identifier) : base(schema, identifier)
        {
            _schema         = schema;
            _value          = _schema.DefaultValue;
            _valueState     = base.State;
        }

        /// <summary>
        /// Gets raised when the <see cref="Value"/> property gets changed.
        /// </summary>
        public event EventHandler<ICodabixEntityValueMember, ValueChangedEventArgs> ValueChanged
        {
            add
            {
                // Lock-free add: combine the handler with the snapshot and publish it only if the
                // field still holds that snapshot. If another thread changed the field in between,
                // CompareExchange returns the newer delegate and the loop retries with it.
                EventHandler<ICodabixEntityValueMember, ValueChangedEventArgs>? current = _valueChanged;
                EventHandler<ICodabixEntityValueMember, ValueChangedEventArgs>? previous;

                do
                {
                    previous    = current;
                    current     = Interlocked.CompareExchange(ref _valueChanged, previous + value, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<ICodabixEntityValueMember, ValueChangedEventArgs>? current = _valueChanged;
                EventHandler<ICodabixEntityValueMember, ValueChangedEventArgs>? previous;

                do
                {
                    previous    = current;
                    // Same retry loop as add; removing a handler that was never added leaves the
                    // delegate unchanged.
                    current     = Interlocked.CompareExchange(ref _valueChanged, previous - value, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Gets the default value of the value member as defined in the schema.
        /// </summary>
        public object DefaultValue => _schema.DefaultValue;
        
        /// <inheritdoc cref="ICodabixEntityValueMember.Schema"/>
        public ICodabixEntityValueMemberSchema Schema => _schema;

        /// <inheritdoc cref="CodabixEntity.State"/>
        public override CodabixEntityState State => (base.State == CodabixEntityState.InSync) ? _valueState : base.State;

        /// <summary>
        /// Gets or sets the current value of the value member.
        /// </summary>
        /// <remarks>
        /// The value won't be automatically saved to the server, call <see cref="CodabixEntity.Save"/> to save this entity to
        /// the server.
        /// </remarks>
        public object Value
        {
            get => _value;
            set 
            { 
                object oldValue = _value;
                // If the current value is an array, oldValue becomes a new array with the elements
                // copied, up to the first-dimension length. The event then still reports the old
                // contents if the same array instance is changed in place and assigned again.
                Type? valueType = _value?.GetType();
                
                if (valueType?.IsArray == true)
                {
                    int length  = (_value as Array)!.GetLength(0);

                    oldValue    = Array.CreateInstance(valueType.GetElementType()!, length);

                    Array.Copy((_value as Array)!, (oldValue as Array)!, length);
                }
                
                _value = value; 

                // There is no equality check, so assigning an equal value still raises
                // ValueChanged and marks the member Modified.
                RaiseValueChanged(oldValue, _value);
            }
        }

        protected override object EntityPath
        {
            get
            {
                CodabixNodeType nodeType = EntityType.NodeType;
                
                // For File and Directory nodes the path is the value as a string, or the default
                // when Value is null.
                if (nodeType == CodabixNodeType.File || nodeType == CodabixNodeType.Directory)
                {
                    return Convert.ToString(Value ?? DefaultValue)!;
                }

                return base.EntityPath;
            }
        }

        /// <summary>
        /// For a node property, returns the matching property of SourceNode. A property not handled
        /// here falls through to DefaultValue. Otherwise the node's value is read through
        /// As&lt;object&gt; with DefaultValue as fallback, and a node value that is not a
        /// CodabixNodeValue also yields DefaultValue.
        /// </summary>
        private object GetValueFromSource()
        {
            ICodabixNode node = SourceNode;
                
            if (IsNodeProperty)
            {
                CodabixNodeProperty property = NodeProperty.Value;

                if      (property == CodabixNodeProperty.Name)              return node.Name;
                else if (property == CodabixNodeProperty.DisplayName)       return node.DisplayName;
                else if (property == CodabixNodeProperty.Description)       return node.Description;
                else if (property == CodabixNodeProperty.Path)              return node.Path;
                else if (property == CodabixNodeProperty.Type)              return node.Type;
                else if (property == CodabixNodeProperty.PathType)          return node.PathType;
                else if (property == CodabixNodeProperty.ValueType)         return node.ValueType;
                else if (property == CodabixNodeProperty.HistoryInterval)   return node.HistoryInterval;
                else if (property == CodabixNodeProperty.HistoryOptions)    return node.HistoryOptions;
                else if (property == CodabixNodeProperty.HistoryResolution) return node.HistoryResolution;
                else if (property == CodabixNodeProperty.OperationAccess)   return node.OperationAccess;
                else if (property == CodabixNodeProperty.ReadPropertyAccess)return node.ReadPropertyAccess;
                else if (property == CodabixNodeProperty.WritePropertyAccess)return node.WritePropertyAccess;
            }
            else if ((node.Value is CodabixNodeValue value))
            {
                return value.As<object>(DefaultValue);
            }
            
            return DefaultValue;
        }

        /// <summary>
        /// Resets the value of the value member to its <see cref="DefaultValue"/>.
        /// </summary>
        public void ResetValue()
        {
            // Goes through the Value setter, so it raises ValueChanged and marks the member
            // Modified like any other assignment.
            Value = DefaultValue;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // String values are quoted, so a member named Name holding abc prints as Name [type] |
            // "abc".
            return $"{EntityName} [{EntityType}] | {(_value is string ? $"\"{_value}\"" : _value)}";
        }

        /// <inheritdoc />
        protected sealed override CodabixEntityBinding CreateBinding()
        {
            return new CustomEntityBinding(this);
        }

        protected sealed override void DeleteCore()
        {
            // Only members with their own node delete it; a node property is part of the owner's
            // node, which is not deleted here.
            if (IsNodeProperty == false) Binding.Service.DeleteNode(this);
            
            base.DeleteCore();

            _valueState = base.State;
        }

        // a node property is a property of the owner's node
        private ICodabixNode SourceNode => IsNodeProperty && Owner != null ? Owner.Binding.Node : Binding.Node;

        /// <summary>
        /// The source value is assigned through the setter, which raises ValueChanged and may set
        /// Modified. Resetting _valueState after base.LoadCore clears that again, so a fresh load
        /// counts as unmodified.
        /// </summary>
        protected sealed override void LoadCore(CodabixEntityLoadSettings settings)
        {
            // a member bound one way to its node (e.g. a channel's Control/Sequence) only writes the node
            if (SourceNode.IsDetached == false && Binding.UsedMode != CodabixEntityBindingMode.OneWayToNode)
            {
                Value = GetValueFromSource();
            }
            
            base.LoadCore(settings);

            _valueState = base.State;
        }

        /// <summary>
        /// While initializing, only the handlers run; otherwise both the value state and the entity
        /// state become Modified before handlers are invoked.
        /// </summary>
        protected virtual void OnValueChanged(ValueChangedEventArgs e)
        {
            if (IsInitializing == false)
            {
                _valueState = CodabixEntityState.Modified;
                State       = CodabixEntityState.Modified;
            }
            
            _valueChanged?.Invoke(this, e);
        }
        
        protected void RaiseValueChanged(object? oldValue, object? newValue)
        {
            OnValueChanged(new ValueChangedEventArgs(oldValue, newValue));
        }

        /// <summary>
        /// Only non-property members on an attached node write their value. A modified value is
        /// written when IncludeModified is set, and an unmodified one when IncludeUnmodified is
        /// set. With both options set the value is always written; with neither it never is.
        /// </summary>
        protected sealed override void SaveCore(CodabixEntitySaveSettings settings)
        {
            CodabixEntityBinding binding = Binding;

            if (binding.Node.IsDetached == false)
            {
                if (IsNodeProperty == false)
                {
                    bool valueModified      = _valueState == CodabixEntityState.Modified;
                    bool includeModified    = settings.IsEnabled(CodabixEntitySaveOptions.IncludeModified);
                    bool includeUnmodified  = settings.IsEnabled(CodabixEntitySaveOptions.IncludeUnmodified);

                    if (includeModified && valueModified || includeUnmodified && valueModified == false)
                    {
                        binding.Service.UpdateNodeValue(this, Value!);
                    }
                }
            }
            
            base.SaveCore(settings);

            _valueState = base.State;
        }
        
        #region Type definition
        /// <summary>
        /// Carries the values before and after an assignment; OldValue may be an array copy made by
        /// the Value setter.
        /// </summary>
        public class ValueChangedEventArgs : EventArgs
        {
            [DebuggerBrowsable( DebuggerBrowsableState.Never)]
            private                                 object? _newValue;
            [DebuggerBrowsable( DebuggerBrowsableState.Never)]
            private                                 object? _oldValue;

            public ValueChangedEventArgs(object? oldValue, object? newValue)
            {
                _oldValue = oldValue;
                _newValue = newValue;
            }
            
            public object? NewValue => _newValue;
            public object? OldValue => _oldValue;
        }
        
        private sealed partial class CustomEntityBinding : CodabixEntityBinding
        {
            /// <summary>
            /// Unless the binding only writes to the node, binding pulls the source value into the
            /// entity. An entity already Modified keeps its local value.
            /// </summary>
            protected override void OnBound(EventArgs e)
            {
                if (UsedMode != CodabixEntityBindingMode.OneWayToNode && this.TryGetEntity<CodabixEntityValueMember>(out CodabixEntityValueMember? entity))
                {
                    if (entity.State != CodabixEntityState.Modified)
                    {
                        entity.Value = entity.GetValueFromSource();
                    }
                }
                
                base.OnBound(e);
            }

            /// <summary>
            /// OneWayToNode and TwoWay listen to the entity so its changes can reach the node.
            /// OneWay and TwoWay listen to the node's PropertyChanged for a node property, or to
            /// its ValueChanged otherwise, so node changes reach the entity.
            /// </summary>
            protected override void ResumeCore(bool deep)
            {
                if (IsActive && this.TryGetEntity<CodabixEntityValueMember>(out CodabixEntityValueMember? entity))
                {
                    CodabixEntityBindingMode mode = UsedMode;
                    
                    if (mode == CodabixEntityBindingMode.OneWayToNode || mode == CodabixEntityBindingMode.TwoWay)
                    {
                        entity.ValueChanged += OnValueChanged;
                    }
                    if (mode == CodabixEntityBindingMode.OneWay || mode == CodabixEntityBindingMode.TwoWay)
                    {
                        if (entity.IsNodeProperty) 
                        {
                             Node.PropertyChanged += OnValueChanged;
                        }
                        else Node.ValueChanged    += OnValueChanged;
                    }
                }
                
                base.ResumeCore(deep);
            }

            /// <summary>
            /// Must mirror ResumeCore exactly, detaching the same handlers for the same modes;
            /// otherwise a handler stays attached or is removed twice.
            /// </summary>
            protected override void SuspendCore(bool deep)
            {
                if (IsActive && this.TryGetEntity<CodabixEntityValueMember>(out CodabixEntityValueMember? entity))
                {
                    CodabixEntityBindingMode mode = UsedMode;
                    
                    if (mode == CodabixEntityBindingMode.OneWayToNode || mode == CodabixEntityBindingMode.TwoWay)
                    {
                        entity.ValueChanged -= OnValueChanged;
                    }
                    if (mode == CodabixEntityBindingMode.OneWay || mode == CodabixEntityBindingMode.TwoWay)
                    {
                        if (entity.IsNodeProperty) 
                        {
                             Node.PropertyChanged -= OnValueChanged;
                        }
                        else Node.ValueChanged    -= OnValueChanged;
                    }
                }
                
                base.SuspendCore(deep);
            }
        }
        #endregion
    }
}
