/*
 * Links entities to nodes: registers entities, creates, gets, updates and deletes their nodes, and
 * offers read, write or mode-chosen locks, each sync or async.
 */
using Codabix.EntityModel.Schema;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityService
    {
        Guid Identifier { get; }
        ICodabixNode Node { get; }
        ICodabixNodeService NodeService { get; }
        ICodabixNode CreateNode(ICodabixEntity entity);
        void DeleteNode(ICodabixEntity entity);
        IEnumerable<ICodabixEntity> GetEntities();
        ICodabixNode GetNode(ICodabixEntity entity, CodabixNodeRetrievalOptions options);
        /// <summary>
        /// This overload also reports a CodabixNodeRetrievalResult through result, such as Existing
        /// or Created.
        /// </summary>
        ICodabixNode GetNode(ICodabixEntity entity, CodabixNodeRetrievalOptions options, out CodabixNodeRetrievalResult result);
        ICodabixNodeLock Lock(CodabixNodeLockMode mode);
        Task<ICodabixNodeLock> LockAsync(CodabixNodeLockMode mode);
        ICodabixNodeLock LockRead();
        Task<ICodabixNodeLock> LockReadAsync();
        ICodabixNodeLock LockWrite();
        Task<ICodabixNodeLock> LockWriteAsync();
        void RegisterEntity(ICodabixEntity entity);
        void UnregisterEntity(ICodabixEntity entity);
        ICodabixNode UpdateNode(ICodabixEntity entity);
        /// <summary>
        /// Generic over the value type and returns a node value.
        /// </summary>
        CodabixNodeValue UpdateNodeValue<T>(ICodabixEntity entity, T value);
    }
}
