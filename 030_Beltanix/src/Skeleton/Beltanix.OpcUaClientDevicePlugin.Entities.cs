using System;
using System.Threading.Tasks;

using Beltanix;
using Beltanix.EntityModel;
using Beltanix.OpcUa.ClientDevicePlugin;

#region Entities

[BeltanixEntity]
[BeltanixEntityOperationAccess(Include = BeltanixNodeOperationAccess.Apply)]
[BeltanixEntityWriteAccess(Include = BeltanixNodePropertyAccess.AllowAll, Exclude = (BeltanixNodePropertyAccess)0x30000C00)]
sealed class EventSubscriptionNode : BeltanixEntityObject
{
    [BeltanixEntity(Description = "Defines the different settings which apply to a event.", Order = 10)]
    [BeltanixEntityType(typeof(SettingsEntity))]
    public SettingsEntity Settings { get { return this.GetValue<SettingsEntity>(); } }

    [BeltanixEntity(Order = 20)]
    public StatusEntity Status { get { return this.GetValue<StatusEntity>(); } }

    [BeltanixEntity(Order = 30)]
    public OpcClientDeviceEventDataCollection Data { get { return this.GetValue<OpcClientDeviceEventDataCollection>(); } }     

    [BeltanixEntity]
    public async Task Browse()
    {
        Task task;
        using(var binding = await (this.Binding.Service ?? throw new InvalidOperationException()).LockReadAsync())
        {
            var node = ((OpcClientChannel)this.Parent?.Parent)?.Worker ?? throw new InvalidOperationException(BeltanixEntityResources.Instance.NodeNoWorker);
            this.Settings.Load();
            var typeId = this.Settings.TypeId;
            var location = this.Data.Binding.Node;
            task = node.RequestOpcDeviceNodeEventAsync(typeId, location);
        }
        await task;
    }

    [BeltanixEntity]
    public async Task ConditionRefresh()
    {
        Task task;
        using(var binding = await (this.Binding.Service ?? throw new InvalidOperationException()).LockReadAsync())
        {
            var node = ((OpcClientChannel)this.Parent?.Parent)?.Worker ?? throw new InvalidOperationException(BeltanixEntityResources.Instance.NodeNoWorker);
            var location = this.Binding.Node;
            task = node.ConditionRefreshAsync(location);
        }
        await task;
    }

    protected override BeltanixEntityType EntityType
    {
        get
        {
            var binding = this.Binding;
            if (binding.IsBound)
            {
                IBeltanixNode node = binding.Node;
                return BeltanixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }
            return base.EntityType;
        }
    }
}

#endregion
