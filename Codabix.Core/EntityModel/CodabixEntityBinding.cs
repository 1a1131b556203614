using System;
using System.Diagnostics;
using System.Threading;

namespace Codabix.EntityModel;

/// <summary>
/// Represents the bound state of an <see cref="ICodabixEntity"/>.
/// </summary>
public partial class CodabixEntityBinding
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private WeakReference<ICodabixEntity> entity;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isSuspended;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CodabixEntityBindingMode mode;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICodabixNode? node;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CodabixNodePath? nodePath;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICodabixEntityService? service;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CodabixEntityBindingSource source;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int suspendCount;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CodabixEntityBindingMode usedMode;

    /// <summary>
    /// Initializes a new instance of the <see cref="CodabixEntityBinding"/> class.
    /// </summary>
    /// <param name="entity">The <see cref="ICodabixEntity"/> owning this <see cref="CodabixEntityBinding"/>.</param>
    /// <param name="source">The preferred <see cref="CodabixEntityBindingSource">source</see> of changes.</param>
    /// <param name="mode">The preferred <see cref="CodabixEntityBindingMode">mode</see>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="entity"/> is <c>null</c>.</exception>
    public CodabixEntityBinding(ICodabixEntity entity, CodabixEntityBindingSource source, CodabixEntityBindingMode mode)
    {
        Lorvirix.Guard.DenyNull(entity, "entity", false);
        
        this.entity = new WeakReference<ICodabixEntity>(entity);
        this.source = source;
        this.mode = mode;

        if (this.mode == CodabixEntityBindingMode.Default)
        {
            this.mode = entity.Schema.BindingMode;
        }

        this.usedMode = this.mode;

        if (this.mode == CodabixEntityBindingMode.Default)
        {
            if (entity is ICodabixEntityObject)
            {
                if (entity is System.Collections.IEnumerable)
                {
                    this.usedMode = CodabixEntityBindingMode.OneWay;
                }
                else
                {
                    this.usedMode = CodabixEntityBindingMode.OneTime;
                }
            }
            else if (entity is ICodabixEntityValueMember)
            {
                if (this.source == CodabixEntityBindingSource.Parent)
                {
                    this.usedMode = CodabixEntityBindingMode.OneWay;
                }
                else if (this.source == CodabixEntityBindingSource.Default)
                {
                    this.usedMode = CodabixEntityBindingMode.OneTime;
                }
                else if (this.source == CodabixEntityBindingSource.Child)
                {
                    this.usedMode = CodabixEntityBindingMode.OneWayToNode;
                }
            }
            else if (entity is ICodabixEntityObjectMember)
            {
                this.usedMode = CodabixEntityBindingMode.OneTime;
            }
        }
    }

    /// <summary>
    /// Occurs when the <see cref="CodabixEntityBinding"/> is bound.
    /// </summary>
    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public event EventHandler? Bound;

    /// <summary>
    /// Occurs when the <see cref="CodabixEntityBinding"/> is unbound.
    /// </summary>
    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public event EventHandler? Unbound;

    /// <summary>
    /// Gets the <see cref="ICodabixEntity"/> instance owning this <see cref="CodabixEntityBinding"/> or <c>null</c> if the <see cref="CodabixEntityBinding">binding</see> was unbound.
    /// </summary>
    public ICodabixEntity? Entity
    {
        get
        {
            ICodabixEntity? entity = null;
            this.entity.TryGetTarget(out entity);
            return entity;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="CodabixEntityBinding"/> is active, that is supposed to transport data.
    /// </summary>
    public bool IsActive
    {
        get
        {
            if (this.IsEnabled)
            {
                return this.IsBound;
            }

            return false;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="CodabixEntityBinding"/> instance is bound.
    /// </summary>
    public bool IsBound
    {
        get => this.service is not null && this.node is not null;
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="CodabixEntityBinding"/> instance is enabled.
    /// </summary>
    public bool IsEnabled
    {
        get => this.usedMode != CodabixEntityBindingMode.Disabled && this.Service is not null;
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="CodabixEntityBinding"/> instance is suspended.
    /// </summary>
    public bool IsSuspended
    {
        get => this.isSuspended;
    }

    /// <summary>
    /// Gets the <see cref="CodabixEntityBindingMode">mode</see> of the <see cref="CodabixEntityBinding"/>.
    /// </summary>
    public CodabixEntityBindingMode Mode
    {
        get => this.mode;
    }

    /// <summary>
    /// Gets the <see cref="ICodabixNode">node</see> this <see cref="CodabixEntityBinding"/> instance is bound to.
    /// </summary>
    public ICodabixNode? Node
    {
        get => this.node;
    }

    /// <summary>
    /// Gets the <see cref="ICodabixEntityService">service</see> this <see cref="CodabixEntityBinding"/> instance is bound to.
    /// </summary>
    public ICodabixEntityService? Service
    {
        get
        {
            var service = this.service;
            if (service is null)
            {
                var entity = this.Entity;
                var owner = entity as ICodabixEntityObject;

                if (owner is null && entity is ICodabixEntityMember member)
                {
                    if (entity is ICodabixEntityParameter parameter)
                    {
                        owner = parameter.Method?.Owner;
                    }
                    else
                    {
                        owner = member.Owner;
                    }
                }

                while (owner is not null)
                {
                    service = owner.Binding.service;
                    if (service is not null)
                    {
                        break;
                    }

                    owner = owner.Parent;
                }
            }

            return service;
        }
    }

    /// <summary>
    /// Gets the <see cref="CodabixEntityBindingSource">source</see> value indicating the preferred source of changes.
    /// </summary>
    public CodabixEntityBindingSource Source
    {
        get => this.source;
    }

    /// <summary>
    /// Gets the <see cref="CodabixEntityBindingMode">mode</see> this <see cref="CodabixEntityBinding"/> uses.
    /// </summary>
    /// <remarks>If <see cref="Mode"/> is <see cref="CodabixEntityBindingMode.Default"/> this property returns a narrowed mode.</remarks>
    public CodabixEntityBindingMode UsedMode
    {
        get => this.usedMode;
    }

    /// <summary>
    /// Binds the specified <see cref="ICodabixEntityService"/> instance to the <see cref="ICodabixEntity"/> owning this <see cref="CodabixEntityBinding"/>.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="service"/> is <c>null</c>.</exception>
    public void Bind(ICodabixEntityService service)
    {
        Lorvirix.Guard.DenyNull(service, "service", false);

        if (!this.IsBound)
        {
            var options = CodabixNodeRetrievalOptions.None;
            options |= CodabixNodeRetrievalOptions.CreateIfMissing;
            options |= CodabixNodeRetrievalOptions.UpdateIfExists;
            var node = service.GetNode(this.Entity!, options);
            if (node != null)
            {
                this.Bind(service, node);
            }
        }
    }

    /// <summary>
    /// Binds the specified <see cref="ICodabixEntityService"/> and <see cref="ICodabixNode"/> instances to the <see cref="ICodabixEntity"/> owning this <see cref="CodabixEntityBinding"/>.
    /// </summary>
    /// <param name="service">The <see cref="ICodabixEntityService"/> to bind.</param>
    /// <param name="node">The <see cref="ICodabixNode"/> to bind.</param>
    /// <exception cref="ArgumentNullException"><paramref name="service"/> or <paramref name="node"/> is <c>null</c>.</exception>
    public void Bind(ICodabixEntityService service, ICodabixNode node)
    {
        Lorvirix.Guard.DenyNull(service, "service", false);
        Lorvirix.Guard.DenyNull(node, "node", false);

        if (!this.IsBound)
        {
            this.Suspend(true);
            try
            {
                this.service = service;
                this.node = node;
                this.nodePath = this.node.GetNodePath();

                ICodabixEntity? entity = null;
                if (this.IsBound && this.TryGetEntity(out entity))
                {
                    entity!.BeginInit();
                    try
                    {
                        this.OnBound(EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        this.Unbind();
                        CodabixRuntimeLog.LogError($"Failed to bind entity {node.GetNodePath()}. Reason: {ex.Message}");
                    }
                    finally
                    {
                        entity.EndInit();
                    }
                }
            }
            finally
            {
                Thread.MemoryBarrier();
                this.Resume(true);
            }
        }
    }

    /// <summary>
    /// Resumes any suspension.
    /// </summary>
    /// <remarks>Same as <see cref="Resume(bool)">Resume(false)</see>.</remarks>
    public void Resume()
    {
        this.Resume(false);
    }

    /// <summary>
    /// Resumes any suspensions possibly restoring all changes occured while being suspended.
    /// </summary>
    /// <param name="recursive"><c>true</c> to resume binding of child entities; otherwise, <c>false</c>.</param>
    public void Resume(bool recursive)
    {
        var entity = this.Entity;

        if (this.isSuspended)
        {
            if (Interlocked.Decrement(ref this.suspendCount) == 0)
            {
                this.ResumeCore(recursive);
                this.isSuspended = false;
            }
        }
    }

    /// <summary>
    /// Suspends any transportation of changes.
    /// </summary>
    /// <remarks>Same as <see cref="Suspend(bool)">Suspend(false)</see>.</remarks>
    public void Suspend()
    {
        this.Suspend(false);
    }

    /// <summary>
    /// Suspends any transportation of changes.
    /// </summary>
    /// <param name="recursive"><c>true</c> to suspend binding of child entities; otherwise, <c>false</c>.</param>
    public void Suspend(bool recursive)
    {
        var entity = this.Entity;

        if (!this.isSuspended)
        {
            this.SuspendCore(recursive);
        }

        this.isSuspended = true;
        Interlocked.Increment(ref this.suspendCount);
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        var suspension = string.Empty;

        if (this.isSuspended)
        {
            suspension = "[S] ";
        }

        var info = string.Empty;
        if (this.IsActive)
        {
            info = $"({this.nodePath})";
        }

        return $"{suspension}{this.usedMode} - {this.source} - {info}";
    }

    /// <summary>
    /// Raises the <see cref="Bound"/> event.
    /// </summary>
    /// <param name="e">The event data.</param>
    protected virtual void OnBound(EventArgs e)
    {
        this.Bound?.Invoke(this, e);
    }

    /// <summary>
    /// Raises the <see cref="Unbound"/> event.
    /// </summary>
    /// <param name="e">The event data.</param>
    protected virtual void OnUnbound(EventArgs e)
    {
        this.Unbound?.Invoke(this, e);
    }

    /// <summary>
    /// Called to resume any suspensions possibly restoring all changes occured while being suspended.
    /// </summary>
    /// <param name="recursive"><c>true</c> to resume operations recursively; otherwise, <c>false</c>.</param>
    protected virtual void ResumeCore(bool recursive)
    {
    }

    /// <summary>
    /// Called to suspend any transportation of changes.
    /// </summary>
    /// <param name="recursive"><c>true</c> to suspend operations recursively; otherwise, <c>false</c>.</param>
    protected virtual void SuspendCore(bool recursive)
    {
    }

    /// <summary>
    /// Gets the <see cref="ICodabixEntity"/> instance owning this <see cref="CodabixEntityBinding"/> or <c>null</c> if the <see cref="CodabixEntityBinding">binding</see> was unbound.
    /// </summary>
    protected bool TryGetEntity<T>(out T? entity)
        where T : ICodabixEntity
    {
        ICodabixEntity? target = null;
        bool found = this.entity.TryGetTarget(out target);
        entity = (T?)target;
        return found;
    }
}
