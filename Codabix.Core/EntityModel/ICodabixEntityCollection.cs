/*
 * Entity list that is itself an entity and raises collection-change notifications; items are
 * found, tested and removed by nullable Guid key, and created with an optional identifier and
 * schema.
 */
using Codabix.EntityModel.Schema;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityCollection<T> : ICodabixEntity, IList<T>, IReadOnlyList<T>, INotifyCollectionChanged where T : ICodabixEntity
    {
        ICodabixEntitySchema ItemSchema { get; }
        T Add();
        Boolean Contains(Guid? key);
        T CreateItem();
        T CreateItem(Guid? identifier);
        T CreateItem(Guid? identifier, ICodabixEntitySchema schema);
        Boolean Remove(Guid? key);
        T TryGet(Guid? key);
    }
}
