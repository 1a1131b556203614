/*
 * Keeps a module registry in step with the plugin lifecycle. Once ResetEntityMappings subscribes
 * to plugin loading, each loaded host has its plugin types registered and its start and stop
 * events observed. On start, each type that instantiates to a TModule is added; on stopping, each
 * module whose exact runtime type comes from that host is removed. Adding starts an active module,
 * and removal stops it before the base detach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Codabix.EntityModel.Modules;
using Codabix.Plugin;

internal abstract partial class PluginModuleBase<TModule, TProvider> : EntityRegistry<TModule, TProvider> where TModule : ICodabixModule where TProvider : ICodabixModuleProvider
{
    protected override void AttachEntity(TModule module)
    {
        base.AttachEntity(module);
        CodabixModuleControl control = module.Control;
        // Only active modules are started; if Start throws, the exception propagates with the base
        // attach already done.
        if (control
                .IsActive)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                module.Start();
            }
            finally
            {
                stopwatch.Stop();
                int sequence = (int)control.Sequence;
            }
        }
    }

    protected override void ResetEntityMappings()
    {
        // Each call adds one more subscription, so without a matching ClearEntityMappings a loaded
        // plugin would be handled once per subscription.
        base.ResetEntityMappings();
        CodabixPluginManager.PluginLoaded
            += new EventHandler<CodabixPluginHostEventArgs>(
            OnPluginLoaded);
    }

    protected override void ClearEntityMappings()
    {
        // A new delegate for the same instance and method compares equal, so this removes one
        // earlier subscription.
        CodabixPluginManager.PluginLoaded
            -= new EventHandler<CodabixPluginHostEventArgs>(
            OnPluginLoaded);
        base.ClearEntityMappings();
    }

    protected override void DetachEntity(TModule module)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        // Stop runs before the base detach; if it throws, base.DetachEntity is skipped because
        // only the stopwatch is in the finally.
        try
        {
            module.Stop();
        }
        finally
        {
            stopwatch.Stop();
            int sequence = (int)module
                   .Control.Sequence;
        }
        base.DetachEntity(module);
    }

    private IEnumerable<Type> GetPluginTypes(ICodabixPluginHost host)
    {
        // State -2 marks a fresh enumerable, so the first GetEnumerator on this thread reuses this
        // object instead of allocating another.
        PluginTypeEnumerator enumerator = new PluginTypeEnumerator(-2);
        enumerator.Host = host;
        return enumerator;
    }

    private void OnPluginLoaded(object sender, CodabixPluginHostEventArgs e)
    {
        Type type = default(Type);
        foreach (Type item in GetPluginTypes(
                e.Host))
        {
            type = item;
            Register(
                type);
        }
        // Start and stop handlers are attached for each loaded event, so a host raising it twice
        // gets each handler twice.
        e.Host.PluginStarted
            += new EventHandler<CodabixPluginEventArgs>(
            OnPluginStarted);
        e.Host.PluginStopping
            += new EventHandler<CodabixPluginEventArgs>(
            OnPluginStopping);
    }

    private void OnPluginStarted(object sender, CodabixPluginEventArgs e)
    {
        Type type = default(Type);
        foreach (Type item in GetPluginTypes(
                e.Instance.Host))
        {
            type = item;
            try
            {
                // Needs a public parameterless constructor; failures such as a missing one are not
                // caught here and end the loop for the remaining types.
                object obj = Activator.CreateInstance(type);
                if (obj is not TModule)
                {
                    continue;
                }
                TModule module = (TModule)obj;
                AddEntity(
                    module);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the constructor's own exception with its original stack trace; Throw
                // does not return, so the bare throw below is never reached.
                ExceptionDispatchInfo.Throw(
            ex.InnerException
                     ?? ex);
                throw;
            }
        }
    }

    private void OnPluginStopping(object sender, CodabixPluginEventArgs e)
    {
        // Materialized once, so each module check scans a fixed list instead of rerunning the
        // enumerator.
        List<Type> list = GetPluginTypes(
                e.Instance.Host).ToList();
        foreach (TModule item in GetAllEntities())
        {
            if (!list.Contains(
                    item.GetType()))
            {
                continue;
            }
            RemoveEntity(
                item);
        }
    }

    private sealed partial class PluginTypeEnumerator : IEnumerable<Type>, IEnumerable, IEnumerator<Type>, IEnumerator, IDisposable
    {
        /// <summary>
        /// -2 before enumeration starts and 0 once handed out as an enumerator; the dispose helpers
        /// set -1 and -3.
        /// </summary>
        private int state;

        private Type current;

        private int initialThreadId;

        private ICodabixPluginHost host;

        /// <summary>
        /// Set by the creator; GetEnumerator copies it into host, so later changes do not affect
        /// enumerators already obtained.
        /// </summary>
        public ICodabixPluginHost Host;

        private IEnumerator<TProvider> providerEnumerator;

        private IEnumerator<Type> typeEnumerator;

        [DebuggerHidden]
        public PluginTypeEnumerator(int state)
        {
            int num = state;
            this.state
                = num;
            initialThreadId
                = Environment.CurrentManagedThreadId;
        }

        private void DisposeProviderEnumerator()
        {
            int num = -1;
            state
                = num;
            if (providerEnumerator != null)
            {
                providerEnumerator
                    .Dispose();
            }
        }

        private void DisposeTypeEnumerator()
        {
            int num = -3;
            state
                = num;
            if (typeEnumerator != null)
            {
                typeEnumerator
                    .Dispose();
            }
        }

        Type IEnumerator<Type>.Current
        {
            [DebuggerHidden]
            get
            {
                return current;
            }
        }

        [DebuggerHidden]

        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }
        object IEnumerator.Current
        {
            [DebuggerHidden]
            get
            {
                return current;
            }
        }

        [DebuggerHidden]

        IEnumerator<Type> IEnumerable<Type>.GetEnumerator()
        {
            PluginTypeEnumerator enumerator;
            // A different thread or an already started object gets a new enumerator at state 0, so
            // enumerations never share progress.
            if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
            {
                int num = 0;
                state = num;
                enumerator = this;
            }
            else
            {
                enumerator = new PluginTypeEnumerator(0);
            }
            enumerator.host
                = Host;
            return enumerator;
        }
        [DebuggerHidden]

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<Type>)this).GetEnumerator();
        }
    }
}
