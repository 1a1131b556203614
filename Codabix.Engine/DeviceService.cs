/*
 * Keeps the registered devices in the plugin module base and starts or stops them as a group.
 * Registration, removal and lookup by type go straight to the base entity store. Starting happens
 * only while the module reports it is running, holds the base sync root, and undoes itself on
 * failure by stopping the devices already reached. Stopping has no such undo. Stub devices are
 * skipped by every start and stop loop.
 */
using System.Collections.Generic;
using System.Linq;
using Codabix;
using Codabix.EntityModel.Modules.Device;

internal sealed partial class DeviceService : PluginModuleBase<ICodabixDevice, ICodabixDeviceProvider>, ICodabixDeviceService
{
    public IEnumerable<T> GetDevices<T>() where T : ICodabixDevice
    {
        return this.GetEntitiesOfType<T>();
    }

    public void RegisterDevice(ICodabixDevice device)
    {
        this.AddEntity(device);
    }

    public void StartDevices()
    {
        lock (this.GetSyncRoot())
        {
            if (this.IsRunning())
            {
                int index = 0;
                // Copied to an array so the rollback can walk back by index over the same snapshot
                // the start loop used.
                var devices = this.GetAllEntities().ToArray();

                try
                {
                    for (; index < devices.Length; index++)
                    {
                        ICodabixDevice device = devices[index];
                        if (device is not CodabixDeviceStub)
                        {
                            device.Start();
                        }
                    }
                }
                catch
                {
                    // index still points at the device whose Start threw, so that device is
                    // stopped too, followed by all earlier ones in reverse order. With three
                    // devices and a failure at the second, devices 1 and 0 are stopped and the
                    // exception is rethrown.
                    for (; index >= 0; index--)
                    {
                        ICodabixDevice device = devices[index];
                        if (device is not CodabixDeviceStub)
                        {
                            device.Stop();
                        }
                    }

                    throw;
                }
            }
        }
    }

    public void StartDevices<T>() where T : ICodabixDevice
    {
        lock (this.GetSyncRoot())
        {
            if (this.IsRunning())
            {
                int index = 0;
                var devices = this.GetEntitiesOfType<T>().ToArray();

                try
                {
                    for (; index < devices.Length; index++)
                    {
                        T device = devices[index];
                        if (device is not CodabixDeviceStub)
                        {
                            device.Start();
                        }
                    }
                }
                catch
                {
                    for (; index >= 0; index--)
                    {
                        T device = devices[index];
                        if (device is not CodabixDeviceStub)
                        {
                            device.Stop();
                        }
                    }

                    throw;
                }
            }
        }
    }

    public void StopDevices()
    {
        lock (this.GetSyncRoot())
        {
            // There is no rollback here: an exception from one Stop leaves the remaining devices
            // unstopped and passes to the caller.
            foreach (ICodabixDevice device in this.GetAllEntities())
            {
                if (device is not CodabixDeviceStub)
                {
                    device.Stop();
                }
            }
        }
    }

    public void StopDevices<T>() where T : ICodabixDevice
    {
        lock (this.GetSyncRoot())
        {
            foreach (T device in this.GetEntitiesOfType<T>().OfType<T>())
            {
                if (device is not CodabixDeviceStub)
                {
                    device.Stop();
                }
            }
        }
    }

    public void UnregisterDevice(ICodabixDevice device)
    {
        this.RemoveEntity(device);
    }
}
