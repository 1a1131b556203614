/*
 * Device registry: register or unregister device entities, enumerate them by type, and start or
 * stop all devices or only those of a given type.
 */
using Codabix.EntityModel.Modules.Device;
using System.Collections.Generic;

namespace Codabix
{
    public interface ICodabixDeviceService : ICodabixService
    {
        public void RegisterDevice(ICodabixDevice deviceEntity);
        public void UnregisterDevice(ICodabixDevice deviceEntity);
        public IEnumerable<T> GetDevices<T>() where T : ICodabixDevice;
        public void StartDevices();
        public void StartDevices<T>() where T : ICodabixDevice;
        public void StopDevices();
        public void StopDevices<T>() where T : ICodabixDevice;
    }
}
