/*
 * Exposes an OPC UA event subscription as a Codabix entity with its settings, status and event
 * data, plus two operations, Browse and ConditionRefresh. Each operation takes a read lock from
 * the binding's service and finds the worker on the grandparent channel. It starts the request
 * while the lock is held, then awaits the request after the lock is released, so the lock is not
 * held for the whole request. When the node is bound, its entity type follows the bound node.
 */
using System;
using System.Threading.Tasks;

using Codabix;
using Codabix.EntityModel;
using Codabix.OpcUa.ClientDevicePlugin;

#region Entities

[CodabixEntity]
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.Apply)]
[CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.AllowAll, Exclude = (CodabixNodePropertyAccess)0x30000C00)]
sealed class EventSubscriptionNode : CodabixEntityObject
{
    [CodabixEntity(Description = "Defines the different settings which apply to a event.", Order = 10)]
    [CodabixEntityType(typeof(SettingsEntity))]
    public SettingsEntity Settings { get { return this.GetValue<SettingsEntity>(); } }

    [CodabixEntity(Order = 20)]
    public StatusEntity Status { get { return this.GetValue<StatusEntity>(); } }

    [CodabixEntity(Order = 30)]
    public OpcClientDeviceEventDataCollection Data { get { return this.GetValue<OpcClientDeviceEventDataCollection>(); } }     

    [CodabixEntity]
    public async Task Browse()
    {
        // Declared outside the using block so the task can be awaited after the read lock is
        // disposed.
        Task task;
        using(var binding = await (this.Binding.Service ?? throw new InvalidOperationException()).LockReadAsync())
        {
            // The grandparent is cast with an explicit cast, so a grandparent of another type
            // throws InvalidCastException; a missing parent or a null Worker throws
            // InvalidOperationException.
            var node = ((OpcClientChannel)this.Parent?.Parent)?.Worker ?? throw new InvalidOperationException(CodabixEntityResources.Instance.NodeNoWorker);
            // Loads settings before reading TypeId, so the request uses the stored value.
            this.Settings.Load();
            var typeId = this.Settings.TypeId;
            // Browse targets the node bound to Data, while ConditionRefresh targets this entity's
            // own bound node.
            var location = this.Data.Binding.Node;
            task = node.RequestOpcDeviceNodeEventAsync(typeId, location);
        }
        await task;
    }

    [CodabixEntity]
    public async Task ConditionRefresh()
    {
        Task task;
        using(var binding = await (this.Binding.Service ?? throw new InvalidOperationException()).LockReadAsync())
        {
            var node = ((OpcClientChannel)this.Parent?.Parent)?.Worker ?? throw new InvalidOperationException(CodabixEntityResources.Instance.NodeNoWorker);
            var location = this.Binding.Node;
            task = node.ConditionRefreshAsync(location);
        }
        await task;
    }

    protected override CodabixEntityType EntityType
    {
        get
        {
            var binding = this.Binding;
            // Unbound nodes fall back to the base entity type.
            if (binding.IsBound)
            {
                ICodabixNode node = binding.Node;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }
            return base.EntityType;
        }
    }
}

#endregion
