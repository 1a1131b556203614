/*
 * Holds registered extensions in the plugin module base and starts or stops them together.
 * Register, unregister and typed lookup delegate directly to the base entity store. Both start
 * methods act only while the module is running and hold the base sync root. On an exception they
 * stop every extension from the failing one back to the first, then rethrow. Stub extensions are
 * never started or stopped.
 */
using System.Collections.Generic;
using System.Linq;
using Codabix;
using Codabix.EntityModel.Modules.Extension;

internal sealed partial class ExtensionService : PluginModuleBase<ICodabixExtension, ICodabixExtensionProvider>, ICodabixExtensionService
{
    public IEnumerable<T> GetExtensions<T>() where T : ICodabixExtension
    {
        return this.GetEntitiesOfType<T>();
    }

    public void RegisterExtension(ICodabixExtension extension)
    {
        this.AddEntity(extension);
    }

    public void StartExtensions()
    {
        lock (this.GetSyncRoot())
        {
            if (this.IsRunning())
            {
                int index = 0;
                // The snapshot array lets the undo loop revisit exactly the extensions the start
                // loop saw, by index.
                var extensions = this.GetAllEntities().ToArray();

                try
                {
                    for (; index < extensions.Length; index++)
                    {
                        ICodabixExtension extension = extensions[index];
                        if (extension is not CodabixExtensionStub)
                        {
                            extension.Start();
                        }
                    }
                }
                catch
                {
                    // Starts at the extension whose Start failed, so that extension gets Stop as
                    // well. A failure at index 0 stops only that one before the rethrow.
                    for (; index >= 0; index--)
                    {
                        ICodabixExtension extension = extensions[index];
                        if (extension is not CodabixExtensionStub)
                        {
                            extension.Stop();
                        }
                    }

                    throw;
                }
            }
        }
    }

    public void StartExtensions<T>() where T : ICodabixExtension
    {
        lock (this.GetSyncRoot())
        {
            if (this.IsRunning())
            {
                int index = 0;
                // Only extensions of type T are started. Others keep their current state, and the
                // undo stops only this typed subset.
                var extensions = this.GetEntitiesOfType<T>().ToArray();

                try
                {
                    for (; index < extensions.Length; index++)
                    {
                        T extension = extensions[index];
                        if (extension is not CodabixExtensionStub)
                        {
                            extension.Start();
                        }
                    }
                }
                catch
                {
                    for (; index >= 0; index--)
                    {
                        T extension = extensions[index];
                        if (extension is not CodabixExtensionStub)
                        {
                            extension.Stop();
                        }
                    }

                    throw;
                }
            }
        }
    }

    public void StopExtensions()
    {
        lock (this.GetSyncRoot())
        {
            foreach (ICodabixExtension extension in this.GetAllEntities())
            {
                if (extension is not CodabixExtensionStub)
                {
                    extension.Stop();
                }
            }
        }
    }

    public void StopExtensions<T>() where T : ICodabixExtension
    {
        lock (this.GetSyncRoot())
        {
            // Stops in enumeration order without rollback. If one Stop throws, later extensions
            // are not stopped.
            foreach (T extension in this.GetEntitiesOfType<T>().OfType<T>())
            {
                if (extension is not CodabixExtensionStub)
                {
                    extension.Stop();
                }
            }
        }
    }

    public void UnregisterExtension(ICodabixExtension extension)
    {
        this.RemoveEntity(extension);
    }
}
