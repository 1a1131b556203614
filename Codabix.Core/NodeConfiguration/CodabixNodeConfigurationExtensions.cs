/*
 * Keeps side data for nodes without changing the node objects: an attached configuration and a
 * list of context-menu actions, each held in a ConditionalWeakTable keyed by node, so an entry
 * lives only as long as its node. The entity overloads turn an entity's binding into a node and a
 * schema, build the configuration under the service's read lock, and store it on the node.
 * Registering or unregistering an action needs a read-write node lock, then raises
 * NodeContextMenuChanged. Handlers are copied under a lock and each runs inside its own access
 * level. GetContextMenuActions gathers the filtered actions of a sequence of nodes.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Schema;
using Codabix.NodeConfiguration.AttachedNodeConfiguration;
using Codabix.NodeConfiguration.ContextMenu;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Lorvirix;

namespace Codabix.NodeConfiguration
{
    public static partial class CodabixNodeConfigurationExtensions
    {
        /// <summary>
        /// Guards attachedConfigurations and the cached value inside each wrapper together, so a
        /// read never sees a wrapper while it is being set.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly object attachedConfigurationLock = new object();

        /// <summary>
        /// Maps a node to a wrapper object that is created on the first set. Nodes that were never
        /// configured have no entry.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly ConditionalWeakTable<ICodabixNode, CachedContextMenuConfiguration> attachedConfigurations = new ConditionalWeakTable<ICodabixNode, CachedContextMenuConfiguration>();

        /// <summary>
        /// These lists have no lock of their own. Every method here that reads or changes them
        /// first demands a ReadWrite node lock.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly ConditionalWeakTable<ICodabixNode, List<CodabixContextMenuAction>> contextMenuActions = new ConditionalWeakTable<ICodabixNode, List<CodabixContextMenuAction>>();

        /// <summary>
        /// Each handler is stored with the access level it is invoked under. The list object is
        /// also the lock for its own access.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly List<(EventHandler<Type, CodabixNodeContextMenuChangedEventArgs> Handler, CodabixNodeLockAccessLevel AccessLevel)> contextMenuChangedEventHandlers = new List<(EventHandler<Type, CodabixNodeContextMenuChangedEventArgs> Handler, CodabixNodeLockAccessLevel AccessLevel)>();

        /// <summary>
        /// Custom accessors, so every subscriber added through this event is recorded with the
        /// Plugin access level.
        /// </summary>
        public static event EventHandler<Type, CodabixNodeContextMenuChangedEventArgs> NodeContextMenuChanged
        {
            add
            {
                Guard.DenyNull(value, nameof(value));

                lock (contextMenuChangedEventHandlers)
                {
                    contextMenuChangedEventHandlers.Add((value, CodabixNodeLockAccessLevel.Plugin));
                }
            }
            remove
            {
                Guard.DenyNull(value, nameof(value));

                lock (contextMenuChangedEventHandlers)
                {
                    // Tuple equality removes only the first entry with the same delegate and the
                    // Plugin level. Removing a handler that was never added does nothing.
                    contextMenuChangedEventHandlers.Remove((value, CodabixNodeLockAccessLevel.Plugin));
                }
            }
        }

        /// <summary>
        /// GetValue creates the wrapper on the first call for a node. Later calls replace the
        /// cached configuration in that same wrapper.
        /// </summary>
        public static void SetAttachedConfiguration(this ICodabixNode node, CodabixAttachedNodeConfiguration configuration)
        {
            lock (attachedConfigurationLock)
            {
                attachedConfigurations.GetValue(node, _ => new CachedContextMenuConfiguration()).SetCachedAttachedConfiguration(configuration);
            }
        }

        /// <summary>
        /// Builds the configuration from the entity's own schema.
        /// </summary>
        public static void SetAttachedConfiguration(this ICodabixEntity entity, params CodabixNodePath[] entityPaths)
        {
            SetAttachedConfiguration(entity, () => entity.Schema, schema => CodabixNodeConfiguration.Of(schema, entityPaths));
        }

        public static void SetAttachedConfiguration(this ICodabixEntity entity, string title, params CodabixNodePath[] entityPaths)
        {
            SetAttachedConfiguration(entity, () => entity.Schema, schema => CodabixNodeConfiguration.Of(schema, title, entityPaths));
        }

        /// <summary>
        /// Builds the configuration from the collection's ItemSchema but stores it on the
        /// collection's own node.
        /// </summary>
        public static void SetAttachedItemConfiguration<T>(this ICodabixEntityCollection<T> entity, params CodabixNodePath[] entityPaths) where T : ICodabixEntity
        {
            SetAttachedConfiguration(entity, () => entity?.ItemSchema, schema => CodabixNodeConfiguration.Of(schema, entityPaths));
        }

        public static void SetAttachedItemConfiguration<T>(this ICodabixEntityCollection<T> entity, string title, params CodabixNodePath[] entityPaths) where T : ICodabixEntity
        {
            SetAttachedConfiguration(entity, () => entity?.ItemSchema, schema => CodabixNodeConfiguration.Of(schema, title, entityPaths));
        }

        /// <summary>
        /// Does nothing, silently, when the entity is null, unbound, bound without a service, or
        /// when the schema is not an object schema. The schema delegate runs only once a service
        /// exists. The configuration delegate runs while the service read lock is held.
        /// </summary>
        private static void SetAttachedConfiguration(this ICodabixEntity entity, Func<ICodabixEntitySchema?> schema, Func<ICodabixEntityObjectSchema, CodabixAttachedNodeConfiguration> configuration)
        {
            var binding = entity?.Binding;
            var service = binding?.Service;

            if (service is not null)
            {
                ICodabixEntityObjectSchema? entitySchema = (schema() as ICodabixEntityObjectSchema);

                if (entitySchema is not null)
                {
                    using (service.LockRead())
                    {
                        var attachedConfiguration = configuration(entitySchema);
                        // binding cannot be null here, because service was read from it.
                        binding!.Node.SetAttachedConfiguration(attachedConfiguration);
                    }
                }
            }
        }

        /// <summary>
        /// Copying the handlers under the lock and invoking them outside it lets a handler
        /// subscribe or unsubscribe during the raise without modifying the list being enumerated.
        /// The type object is passed as sender, since there is no instance.
        /// </summary>
        private static void RaiseNodeContextMenuChanged(ICodabixNodeService nodeService, CodabixNodeContextMenuChangedEventArgs e)
        {
            List<(EventHandler<Type, CodabixNodeContextMenuChangedEventArgs> Handler, CodabixNodeLockAccessLevel AccessLevel)> eventHandlers = new List<(EventHandler<Type, CodabixNodeContextMenuChangedEventArgs> Handler, CodabixNodeLockAccessLevel AccessLevel)>();

            lock (contextMenuChangedEventHandlers)
            {
                eventHandlers.AddRange(contextMenuChangedEventHandlers);
            }

            foreach (var eventHandler in eventHandlers)
            {
                using (nodeService.CurrentNodeLock.EnterAccessLevel(eventHandler.AccessLevel))
                {
                    eventHandler.Handler(typeof(CodabixNodeConfigurationExtensions), e);
                }
            }
        }

        /// <summary>
        /// Returns null when no configuration was ever set for the node.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static CodabixAttachedNodeConfiguration? GetAttachedConfiguration(this ICodabixNode node)
        {
            lock (attachedConfigurationLock)
            {
                attachedConfigurations.TryGetValue(node, out var configuration);
                return configuration?.GetCachedAttachedConfiguration();
            }
        }

        /// <summary>
        /// Returns null when the entity is null or is not bound to a node.
        /// </summary>
        public static CodabixAttachedNodeConfiguration? GetAttachedConfiguration(this ICodabixEntity entity)
        {
            ICodabixNode? node = entity?.Binding?.Node;

            if (node is null)
            {
                return null;
            }

            return node.GetAttachedConfiguration();
        }

        /// <summary>
        /// Reads the same node slot as GetAttachedConfiguration on the collection itself. Setting
        /// either the item configuration or the collection's own configuration therefore overwrites
        /// the other.
        /// </summary>
        public static CodabixAttachedNodeConfiguration? GetAttachedItemConfiguration<T>(this ICodabixEntityCollection<T> entity) where T : ICodabixEntity
        {
            return GetAttachedConfiguration(entity);
        }

        /// <summary>
        /// A null CurrentNodeLock also fails the check, because null is not ReadWrite. Adding the
        /// same action twice stores two entries. The change event is raised after the add.
        /// </summary>
        public static void RegisterContextMenuAction(this ICodabixNode node, ICodabixNodeService nodeService, CodabixContextMenuAction action)
        {
            if (nodeService.CurrentNodeLock?.Mode != CodabixNodeLockMode.ReadWrite)
            {
                throw new InvalidOperationException(CodexNodeConfigurationResources.UnexpectedContextMenucodexNodeLockMode);
            }

            contextMenuActions.GetValue(node, _ => new List<CodabixContextMenuAction>()).Add(action);
            RaiseNodeContextMenuChanged(nodeService, new CodabixNodeContextMenuChangedEventArgs(node));
        }

        /// <summary>
        /// Removes the first matching entry. If the node has no list or the action is absent,
        /// nothing is removed, but the change event is still raised.
        /// </summary>
        public static void UnregisterContextMenuAction(this ICodabixNode node, ICodabixNodeService nodeService, CodabixContextMenuAction action)
        {
            if (nodeService.CurrentNodeLock?.Mode != CodabixNodeLockMode.ReadWrite)
            {
                throw new InvalidOperationException(CodexNodeConfigurationResources.UnexpectedContextMenucodexNodeLockMode);
            }

            if (contextMenuActions.TryGetValue(node, out var actions))
            {
                actions.Remove(action);
            }

            RaiseNodeContextMenuChanged(nodeService, new CodabixNodeContextMenuChangedEventArgs(node));
        }

        /// <summary>
        /// Needs a ReadWrite lock, and throws for a null node. Actions are collected in the order
        /// of the given nodes, each filtered by that node's own predicate, into a new list. For
        /// example, node A with a filter accepting all and actions [x, y], and node B with a filter
        /// rejecting all and actions [z], gives [x, y].
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IReadOnlyList<CodabixContextMenuAction> GetContextMenuActions(ICodabixNodeService nodeService, IEnumerable<(ICodabixNode Node, Func<CodabixContextMenuAction, bool> InheritanceFilter)> nodes)
        {
            if (nodeService.CurrentNodeLock?.Mode != CodabixNodeLockMode.ReadWrite)
            {
                throw new InvalidOperationException();
            }

            List<CodabixContextMenuAction> contextMenuActions = new List<CodabixContextMenuAction>();

            foreach ((ICodabixNode node, Func<CodabixContextMenuAction, bool> inheritanceFilter) in nodes)
            {
                if (node is null)
                {
                    throw new ArgumentException();
                }

                // The qualified name is needed because the local variable contextMenuActions hides
                // the static field.
                if (CodabixNodeConfigurationExtensions.contextMenuActions.TryGetValue(node, out var registeredContextMenuActions))
                {
                    contextMenuActions.AddRange(registeredContextMenuActions.Where(inheritanceFilter));
                }
            }

            return contextMenuActions;
        }

        private sealed partial class CachedContextMenuConfiguration
        {
            /// <summary>
            /// Read and written only while attachedConfigurationLock is held by the outer methods.
            /// </summary>
            private CodabixAttachedNodeConfiguration? cachedAttachedConfiguration;
        }
    }
}
