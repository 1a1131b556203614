/*
 * Manages interface plugins: registration, removal and lookup go through the base module's entity
 * store, while start and stop walk those entities under the module's sync root and skip stub
 * placeholders. Starting proceeds only while the module reports itself started. If any Start
 * throws, every interface visited so far, including the one that failed, is stopped in reverse
 * order before the exception is rethrown.
 */
using System.Collections.Generic;
using Codabix;
using Codabix.EntityModel.Modules.Interface;
using System.Linq;


internal sealed partial class InterfaceManager : PluginModuleBase<ICodabixInterface, ICodabixInterfaceProvider>, ICodabixInterfaceService, ICodabixService
{
    public IEnumerable<T> GetInterfaces<T>() where T : ICodabixInterface
    {
        return this.GetEntitiesOfType<T>();
    }

    public void RegisterInterface(ICodabixInterface codabixInterface)
    {
        AddEntity(codabixInterface);
    }

    public void StartInterfaces()
    {
        lock (GetSyncRoot())
        {
            if (!IsStarted())
                return;

            // Declared outside the try so the catch knows how far starting got.
            int i = 0;

            // Snapshot into an array so the rollback indexes the same sequence that was started.
            ICodabixInterface[] impls = this.GetAllEntities().ToArray();

            try
            {
                for (; i < impls.Length; ++i)
                {
                    ICodabixInterface impl = impls[i];

                    if (impl is CodabixInterfaceStub)
                        continue;

                    impl.Start();
                }
            }
            catch
            {
                // Counts down from the failing index to zero, so Stop is also called on the
                // interface whose Start threw.
                for (; i >= 0; --i)
                {
                    ICodabixInterface impl = impls[i];

                    if (impl is CodabixInterfaceStub)
                        continue;

                    impl.Stop();
                }
                
                throw;
            }
        }
    }

    public void StartInterfaces<T>() where T : ICodabixInterface
    {
        lock (GetSyncRoot())
        {
            if (!IsStarted())
                return;

            int i = 0;

            // Same start-with-rollback pattern, limited to entities of type T.
            T[] impls = this.GetEntitiesOfType<T>().ToArray();

            try
            {
                for (; i < impls.Length; ++i)
                {
                    T impl = impls[i];

                    if (impl is CodabixInterfaceStub)
                        continue;

                    impl.Start();
                }
            }
            catch
            {
                for (; i >= 0; --i)
                {
                    T impl = impls[i];

                    if (impl is CodabixInterfaceStub)
                        continue;

                    impl.Stop();
                }
                
                throw;
            }
        }
    }

    public void StopInterfaces()
    {
        lock (GetSyncRoot())
        {
            // An exception from a Stop call ends the loop and propagates to the caller.
            foreach (ICodabixInterface impl in this.GetAllEntities())
            {
                if (impl is CodabixInterfaceStub)
                    continue;

                impl.Stop();
            }
        }
    }

    public void StopInterfaces<T>() where T : ICodabixInterface
    {
        lock (GetSyncRoot())
        {
            foreach (T impl in this.GetEntitiesOfType<T>().OfType<T>())
            {
                if (impl is CodabixInterfaceStub)
                    continue;

                impl.Stop();
            }
        }
    }

    public void UnregisterInterface(ICodabixInterface codabixInterface)
    {
        RemoveEntity(codabixInterface);
    }
}
