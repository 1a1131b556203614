using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using Lorvirix;
using Lorvirix.Extensions;

namespace Codabix
{
    /// <summary>
    /// Represents a context for a <c><see cref="ICodabixNode"/></c> that enables lock-safe access.
    /// </summary>
    public class CodabixNodeContext
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixNodeService _nodeService;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixNode _node;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixNodeLock _nodeLock;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixNodePath _nodePath;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixNodeContext _parent;

        private CodabixNodeContext( ICodabixNodeService nodeService, ICodabixNode node )
        {
            Guard.DenyNull( nodeService, "nodeService" );
            Guard.DenyNull( node, "node" );

            _nodeService = nodeService;
            _node = node;
            _nodePath = _node.GetNodePath();

            _node.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Gets whether the <c><see cref="CodabixNodeContext"/></c> is locked.
        /// </summary>
        public bool IsLocked => NodeLock != null;

        /// <summary>
        /// Gets a string representation of the node locator path. Intended for debugging purposes.
        /// </summary>
        public string Key => NodePath.ToString();

        /// <summary>
        /// Gets the <c><see cref="ICodabixNode"/></c>.
        /// </summary>
        public ICodabixNode Node => _node;

        /// <summary>
        /// Gets the <c><see cref="ICodabixNodeLock"/></c>.
        /// </summary>
        public ICodabixNodeLock NodeLock => _nodeLock ?? _nodeService.CurrentNodeLock;

        /// <summary>
        /// Gets the node path.
        /// </summary>
        public CodabixNodePath NodePath => _nodePath;

        /// <summary>
        /// Gets the <c><see cref="ICodabixNodeService"/></c>.
        /// </summary>
        public ICodabixNodeService NodeService => _nodeService;

        /// <summary>
        /// Gets the parent <c><see cref="CodabixNodeContext"/></c>.
        /// </summary>
        public CodabixNodeContext Parent => _parent ?? ( _parent = new CodabixNodeContext( _nodeService, _node.Parent ) );

        /// <summary>
        /// Returns a <c><see cref="CodabixNodeContext"/></c> instance for the specified identifier.
        /// </summary>
        /// <param name="nodeService">The <c><see cref="ICodabixNodeService"/></c> that provides thread safe access to the node tree.</param>
        /// <param name="identifier">The <c><see cref="CodabixNodeQueryIdentifier"/></c> of the <c><see cref="ICodabixNode"/></c>.</param>
        /// <returns>Queries the tree and returns a <c><see cref="CodabixNodeContext"/></c> instance for the specified identifier.</returns>
        public static CodabixNodeContext Enter( ICodabixNodeService nodeService, CodabixNodeQueryIdentifier identifier )
        {
            Guard.DenyNull( identifier, "identifier" );

            using var nodeLock = nodeService.EnterLock( CodabixNodeLockMode.Read );

            if ( nodeLock.FindNode( identifier, CodabixFindNodeOptions.FollowVirtualLinks ) is not ICodabixNode node )
                return null;

            return new CodabixNodeContext( nodeService, node );
        }

        /// <summary>
        /// Creates a new node as a child of this value, instantiates it and returns an <c><see cref="CodabixNodeContext"/></c> instance referencing it.
        /// </summary>
        /// <param name="nodeStructure">The <c><see cref="CodabixNodeStructure"/></c> of the new node.</param>
        /// <returns>Creates a new node as a child of this value, instantiates it and returns an <c><see cref="CodabixNodeContext"/></c> instance referencing it.</returns>
        public CodabixNodeContext Create( CodabixNodeStructure nodeStructure )
        {
            Guard.DenyNull( nodeStructure, "nodeStructure" );
            
            using var nodeLock = _nodeService.EnterLock( CodabixNodeLockMode.ReadWrite );

            if ( nodeLock.CreateNode( nodeStructure ) is not ICodabixNode node )
                return null;

            return new CodabixNodeContext( _nodeService, node ) { _parent = this };
        }

        /// <summary>
        /// Deletes the configuration node in the current <c><see cref="ICodabixNode"/></c> tree.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the node is not detached and no lock is held.</exception>
        public void Delete()
        {
            _node.PropertyChanged -= OnPropertyChanged;

            if ( _node.IsDetached )
                return;

            if ( !IsLocked )
                throw new InvalidOperationException( "The operation was not performed successfully because the lock object was not set." );

            NodeLock.DeleteNode( (CodabixNodeQueryIdentifier)_node.Identifier );
        }

        /// <summary>
        /// Queries the node tree and returns a <c><see cref="CodabixNodeContext"/></c> instance referencing it.
        /// </summary>
        /// <param name="identifier">The <c><see cref="CodabixNodeQueryIdentifier"/></c> of the <c><see cref="ICodabixNode"/></c>.</param>
        /// <returns>Queries the node tree and returns a <c><see cref="CodabixNodeContext"/></c> instance referencing it.</returns>
        public CodabixNodeContext Enter( CodabixNodeQueryIdentifier identifier )
        {
            Guard.DenyNull( identifier, "identifier" );

            using var nodeLock = _nodeService.EnterLock( CodabixNodeLockMode.Read );

            if ( _node.FindNode( identifier, CodabixFindNodeOptions.FollowVirtualLinks ) is not ICodabixNode node )
                return null;

            return new CodabixNodeContext( _nodeService, node ) { _parent = this };
        }

        /// <summary>
        /// Enters and holds the lock.
        /// </summary>
        /// <param name="mode">The <c><see cref="CodabixNodeLockMode"/></c>.</param>
        public ICodabixNodeLock Lock( CodabixNodeLockMode mode )
        {
            _nodeLock = _nodeService.EnterLock( mode );

            return _nodeLock;
        }

        /// <summary>
        /// Enters and holds the lock with the lock mode <c><see cref="CodabixNodeLockMode.ReadWrite"/></c>.
        /// </summary>
        public ICodabixNodeLock LockRead() => Lock( CodabixNodeLockMode.Read );

        /// <summary>
        /// Enters and holds the lock with the lock mode <c><see cref="CodabixNodeLockMode.ReadWrite"/></c>.
        /// </summary>
        public ICodabixNodeLock LockWrite() => Lock( CodabixNodeLockMode.ReadWrite );

        /// <summary>
        /// Reads and converts the value of the specified configuration value to the specified value type.
        /// </summary>
        /// <typeparam name="T">The type to convert the value to.</typeparam>
        /// <param name="defaultValue">The default value if the value is <c>null</c>.</param>
        public T ReadValue<T>( T defaultValue = default )
        {
            var nodeType = _node.Type;
            var nodeValueType = _node.ValueType;
            if ( nodeType == CodabixNodeType.File || nodeType == CodabixNodeType.Directory )
                return (T)( _node.Path ?? defaultValue );

            var value = _node.Value;

            if ( value == null )
                return defaultValue;

            return value.As( defaultValue );
        }

        /// <summary>
        /// Returns a <see cref="string">String</see> that locally represents the value of the current configuration value.
        /// </summary>
        /// <returns>Returns a <see cref="string">String</see> that locally represents the value of the current configuration value.</returns>
        public override string ToString()
        {
            return "<" + Key + ">";
        }

        /// <summary>
        /// Releasees the node lock.
        /// </summary>
        public void Unlock()
        {
            _nodeLock?.Dispose();
            _nodeLock = null;
        }

        /// <summary>
        /// Updates the target node with new properties.
        /// </summary>
        /// <param name="nodeStructure">The new <c><see cref="CodabixNodeStructure"/></c>.</param>
        public void Update( CodabixNodeStructure nodeStructure )
        {
            Guard.DenyNull( nodeStructure, "nodeStructure" );

            nodeStructure.ResetGuid();

            if ( !IsLocked )
                throw new InvalidOperationException( "The operation was not performed successfully because the lock object was not set." );

            // Node type changed between file or folder
            if ( _node.Type.IsFolderNode() != nodeStructure.Type.IsFolderNode() )
            {
                // Delete existing entry and recreate it

                NodeLock.DeleteNode( (CodabixNodeQueryIdentifier)_node.Identifier );

                nodeStructure.ParentIdentifier = (CodabixNodeQueryIdentifier)_node.Parent.Identifier;

                _nodeService.PrepareNode( nodeStructure, CodabixPrepareNodeOptions.RenameDuplicates );

                _node = NodeLock.CreateNode( nodeStructure );
                return;
            }

            // Adjust the name based on predefined flags
            _nodeService.PrepareNode( nodeStructure, CodabixPrepareNodeOptions.RenameDuplicates, _node );

            NodeLock.UpdateNode( (CodabixNodeQueryIdentifier)_node.Identifier, nodeStructure );
        }

        /// <summary>
        /// Writes the specified value to the underlying node value.
        /// </summary>
        /// <typeparam name="T">The type of value to write.</typeparam>
        /// <param name="value">The value to write. It's converted automatically.</param>
        public void WriteValue<T>( T value )
        {
            if ( !IsLocked )
                throw new InvalidOperationException( "The operation was not performed successfully because the lock object was not set." );

            var nodeType = _node.Type;
            var nodeValueType = _node.ValueType;
            if ( value != null )
            {
                if ( nodeType != CodabixNodeType.File && nodeType != CodabixNodeType.Directory )
                {
                    var type = typeof( T );
                    var nodeValue = default( CodabixNodeValue );

                    if ( value is not null )
                        type = value.GetType();

                    type = Nullable.GetUnderlyingType( type ) ?? type;

                    if ( type.IsEnum )
                    {
                        if ( nodeValueType.TypeCode == CodabixTypeCode.String )
                        {
                            object enumValue = Enum.ToObject( type, value );
                            nodeValue = new CodabixNodeValue( Enum.GetName( type, enumValue ) );
                        }
                        else if ( nodeValueType.IsNumeric )
                        {
                            nodeValue = new CodabixNodeValue( Convert.ToInt32( value ) );
                        }
                        else
                        {
                            nodeValue = new CodabixNodeValue( value );
                        }
                    }
                    else
                    {
                        nodeValue = new CodabixNodeValue( value );
                    }

                    _nodeService.WriteNodeValueScheduled( _node, nodeValue );
                }
            }
        }

        private void OnPropertyChanged( ICodabixNode node, CodabixNodePropertyChangedEventArgs e )
        {
            if ( e.Property == CodabixNodeProperty.Name && !Equals( e.OldValue, e.NewValue ) )
                _nodePath = _node.GetNodePath();
        }
    }

}
