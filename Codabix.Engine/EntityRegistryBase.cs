using System;
using System.Collections.Generic;
using Codabix;

/// <summary>
/// The life cycle and locks of the entity registries (the module services). The registry is started with its service
/// catalog (<see cref="ICodabixServiceHost"/>): <see cref="Start"/> loads the entity mappings, <see cref="Stop"/> clears them.
/// </summary>
internal abstract class EntityRegistryBase : ICodabixServiceHost
{
    private readonly object syncRoot = new object();
    private readonly object collectionLock = new object();
    private bool isStarted;

    public void Start(Action<string> log = null)
    {
        lock (this.syncRoot)
        {
            if (this.isStarted)
            {
                return;
            }

            this.ResetEntityMappings();
            this.isStarted = true;
        }
    }

    public void Stop(Action<string> log = null)
    {
        lock (this.syncRoot)
        {
            if (!this.isStarted)
            {
                return;
            }

            this.isStarted = false;
            this.ClearEntityMappings();
        }
    }

    public IEnumerable<T> GetServices<T>() where T : ICodabixService
    {
        yield break;
    }

    /// <summary>
    /// Gets the lock of the registry's entities and life cycle.
    /// </summary>
    protected object GetSyncRoot() => this.syncRoot;

    /// <summary>
    /// Gets the lock of the registry's type mappings.
    /// </summary>
    protected object GetCollectionLock() => this.collectionLock;

    /// <summary>
    /// Returns whether the registry has been started and not stopped since.
    /// </summary>
    protected bool IsRunning()
    {
        lock (this.syncRoot)
        {
            return this.isStarted;
        }
    }

    /// <summary>
    /// Same as <see cref="IsRunning"/>.
    /// </summary>
    protected bool IsStarted() => this.IsRunning();

    /// <summary>
    /// Loads the mappings when the registry starts.
    /// </summary>
    protected virtual void ResetEntityMappings()
    {
    }

    /// <summary>
    /// Clears the mappings when the registry stops.
    /// </summary>
    protected virtual void ClearEntityMappings()
    {
        this.ClearInternal();
    }

    /// <summary>
    /// Clears the registry's own collections.
    /// </summary>
    protected virtual void ClearInternal()
    {
    }
}
