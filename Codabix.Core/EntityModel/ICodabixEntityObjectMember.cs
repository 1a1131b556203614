/*
 * Member that holds an entity object instance, with a default instance, ResetInstance, and an
 * InstanceChanged event typed with the member as sender.
 */
using Codabix.EntityModel.Schema;
using System;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityObjectMember : ICodabixEntityMember
    {
        event EventHandler<ICodabixEntityObjectMember, CodabixEntityObjectMember.InstanceChangedEventArgs> InstanceChanged;

        ICodabixEntityObject DefaultInstance { get; }
        ICodabixEntityObject Instance { get; set; }
        new ICodabixEntityObjectMemberSchema Schema { get; }
        void ResetInstance();
    }
}
