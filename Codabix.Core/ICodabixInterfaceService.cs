/*
 * Interface registry: register or unregister interface entities, enumerate them by type, and start
 * or stop all interfaces or only those of a given type.
 */
using Codabix.EntityModel.Modules.Interface;
using System.Collections.Generic;

namespace Codabix
{
    public interface ICodabixInterfaceService : ICodabixService
    {
        public void RegisterInterface(ICodabixInterface interfaceEntity);
        public void UnregisterInterface(ICodabixInterface interfaceEntity);
        public IEnumerable<T> GetInterfaces<T>() where T : ICodabixInterface;
        public void StartInterfaces();
        public void StartInterfaces<T>() where T : ICodabixInterface;
        public void StopInterfaces();
        public void StopInterfaces<T>() where T : ICodabixInterface;
    }
}
