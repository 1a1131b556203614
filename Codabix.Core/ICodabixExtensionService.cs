/*
 * Extension registry: register or unregister extension entities, enumerate them by type, and start
 * or stop all extensions or only those of a given type.
 */
using System.Collections.Generic;
using Codabix.EntityModel.Modules.Extension;

namespace Codabix
{
    public interface ICodabixExtensionService : ICodabixService
    {
        public void RegisterExtension(ICodabixExtension extensionEntity);
        public void UnregisterExtension(ICodabixExtension extensionEntity);
        public IEnumerable<T> GetExtensions<T>() where T : ICodabixExtension;
        public void StartExtensions();
        public void StartExtensions<T>() where T : ICodabixExtension;
        public void StopExtensions();
        public void StopExtensions<T>() where T : ICodabixExtension;
    }
}
