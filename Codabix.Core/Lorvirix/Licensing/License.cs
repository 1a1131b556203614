/*
 * Presents one licence over an ordered list of data sources, forwarding nearly every property to
 * an active source chosen by GetMostAppropriateLicenseSource: the first source, or a new
 * SystemLicenseDataSource when the list is empty. The constructor copies the sources, subscribes
 * to their Changed and StatusChanged events, then calls Refresh to pick the active source. Each
 * source event re-picks the active source under lockObject, raises the shared status EventAction,
 * and forwards the event through SynchronizingInvoke. Validate runs validators in order and turns
 * the first failing result into an exception, while support expiry is checked against the owner
 * assembly's build date and added to Status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Lorvirix.ProductModel;
using Lorvirix.Reflection;

namespace Lorvirix.Licensing;

[Preserve]
public partial class License
{
    #region Member Variables

    /// <summary>
    /// A private copy of the constructor's array, so callers cannot add or remove sources behind
    /// this instance.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<LicenseDataSource> sources;
    /// <summary>
    /// Null when no owner assembly was given, which makes IsSupportExpired always false.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AssemblyInfo owner;
    /// <summary>
    /// Guards reselection of activeSource and the walk over sources in EnumerateSources and
    /// Refresh.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object lockObject;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly LicenseProduct product;
    /// <summary>
    /// Set first by Refresh in the constructor and replaced each time a source raises Changed or
    /// StatusChanged.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LicenseDataSource activeSource;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ISynchronizeInvoke synchronizingObject;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private EventHandler changedHandler;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private EventHandler statusChangedHandler;
    /// <summary>
    /// Wraps the same list held in sources, so it reflects exactly the sources this licence
    /// watches.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly LicenseDataSourceCollection dataSources;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly EventAction handleStatusChanged;

    #endregion
    #region Public Fields

    /// <summary>
    /// Built with no product, no owner and no sources, so its active source is a fresh
    /// SystemLicenseDataSource and support expiry never applies.
    /// </summary>
    public static readonly License Invalid = new License(null, null, Array.Empty<LicenseDataSource>());

    #endregion
    #region Events

    public event EventHandler Changed
    {
        // Lock-free subscribe: if another thread swaps the field between the read and
        // CompareExchange, the loop retries with the newer delegate.
        add
        {
            EventHandler prev;
            EventHandler eh = changedHandler;
            do
            {
                prev = eh;
                EventHandler comb = (EventHandler)Delegate.Combine(prev, value);
                eh = Interlocked.CompareExchange(ref changedHandler, comb, prev);
            } while (eh != prev);
        }
        // Same compare-and-retry loop as add, so concurrent removals cannot lose each other's
        // changes.
        remove
        {
            EventHandler prev;
            EventHandler eh = changedHandler;
            do
            {
                prev = eh;
                EventHandler comb = (EventHandler)Delegate.Remove(prev, value);
                eh = Interlocked.CompareExchange(ref changedHandler, comb, prev);
            } while (eh != prev);
        }
    }

    public event EventHandler StatusChanged
    {
        add
        {
            EventHandler prev;
            EventHandler eh = statusChangedHandler;
            do
            {
                prev = eh;
                EventHandler comb = (EventHandler)Delegate.Combine(prev, value);
                eh = Interlocked.CompareExchange(ref statusChangedHandler, comb, prev);
            } while (eh != prev);
        }
        remove
        {
            EventHandler prev;
            EventHandler eh = statusChangedHandler;
            do
            {
                prev = eh;
                EventHandler comb = (EventHandler)Delegate.Remove(prev, value);
                eh = Interlocked.CompareExchange(ref statusChangedHandler, comb, prev);
            } while (eh != prev);
        }
    }

    #endregion
    #region Properties

    /// <summary>
    /// All of these read the current activeSource, so their values can change after Refresh or any
    /// source event.
    /// </summary>
    public LicenseDataSource ActiveDataSource => activeSource;

    public short CurrentInstances => activeSource.CurrentInstances;

    public short CurrentRuntime => activeSource.CurrentRuntime;

    public short CurrentUsageDays => activeSource.CurrentUsageDays;

    public LicenseDataSourceCollection DataSources => dataSources;

    public DateTime DateExpires => activeSource.DateExpires;

    public DateTime DateGenerated => activeSource.DateGenerated;

    public DateTime DateLastUsed => activeSource.DateLastUsed;

    /// <summary>
    /// Uses the active source's product, not the product passed to the constructor.
    /// </summary>
    public string Description => activeSource.GetProduct().ToString();

    public bool HasDateExpires => activeSource.HasDateExpires;

    public bool HasIsEvaluation => activeSource.HasIsEvaluation;

    public bool HasIsSubscription => activeSource.HasIsSubscription;

    public bool HasMaxInstances => activeSource.HasMaxInstances;

    public bool HasMaxInstancesExceeded => activeSource.HasMaxInstancesExceeded;

    public bool HasMaxRuntime => activeSource.HasMaxRuntime;

    public bool HasMaxUsageDays => activeSource.HasMaxUsageDays;

    public bool HasSupportExpiryDate => activeSource.HasSupportExpiryDate;

    public long ID => activeSource.ID;

    public bool IsEvaluation => activeSource.IsEvaluation;

    public bool IsExpired => activeSource.IsExpired;

    /// <summary>
    /// True only when the active source is valid and unexpired and the owner's build is covered by
    /// the support period.
    /// </summary>
    public bool IsFulfilled => IsValid &&
        !IsExpired &&
        !IsSupportExpired;

    public bool IsSubscription => activeSource.IsSubscription;

    public bool IsSupportExpired
    {
        get
        {
            // Without an owner or a support expiry date on the licence, support cannot be expired.
            if (owner == null || !HasSupportExpiryDate)
                return false;

            DateTime? buildDate = owner.BuildDate;
            // Only date parts are compared and the test is strict: expiry on the 10th with a build
            // on the 11th gives true, while a build on the same day gives false.
            return buildDate == null
                // Owner has no build date but the license requires it
                ? true
                // Test build date value
                : SupportExpiryDate.Date < buildDate.Value.Date;
        }
    }

    public bool IsValid => activeSource.IsValid;

    public short MaxInstances => activeSource.MaxInstances;

    public short MaxRuntime => activeSource.MaxRuntime;

    public short MaxUsageDays => activeSource.MaxUsageDays;

    public IReadOnlyDictionary<string, object> Metadata => activeSource.Metadata;

    public string Name => activeSource.Name;

    public IReadOnlyDictionary<string, object> Options => activeSource.Options;

    public Assembly Owner => owner?.Assembly;

    public short RemainingInstances => activeSource.RemainingInstances;

    public short RemainingRuntime => activeSource.RemainingRuntime;

    public short RemainingUsageDays => activeSource.RemainingUsageDays;

    public string SerialNumber => activeSource.SerialNumber;

    public LicenseStatus Status
    {
        get
        {
            // Adds the SupportExpired flag on top of the active source's own flags, since support
            // expiry depends on the owner and not on the source.
            LicenseStatus result = activeSource.Status;
            if (IsSupportExpired)
                result |= LicenseStatus.SupportExpired;

            return result;
        }
    }

    public DateTime SupportExpiryDate => activeSource.SupportExpiryDate;

    [Browsable(true)]
    [DefaultValue((string)null)]
    public ISynchronizeInvoke SynchronizingObject
    {
        get => synchronizingObject;
        set => synchronizingObject = value;
    }

    public bool UseNoBranding => activeSource.UseNoBranding;

    public LicenseUser User => activeSource.User;

    public int Volume => activeSource.Volume;

    #endregion
    #region Constructors

    internal License(LicenseProduct product, Assembly owner, params LicenseDataSource[] sources)
    {
        Guard.DenyNull(sources, nameof(sources), true);

        this.product = product;
        // Guard.DenyNull runs before this copy, so the array is checked before use.
        this.sources = new List<LicenseDataSource>(sources);
        if (owner != null)
            this.owner = new AssemblyInfo(owner);

        // Each source is subscribed here, and every later event re-picks the active source.
        dataSources = new LicenseDataSourceCollection(this.sources);
        for (int i = 0; i < this.sources.Count; i++)
        {
            LicenseDataSource source = this.sources[i];
            source.Changed += ChangedHandler;
            source.StatusChanged += StatusChangedHandler;
        }

        // Must be created before Refresh below, because Refresh locks on it.
        lockObject = new object();
        handleStatusChanged = new EventAction(() => this);

        Refresh();
    }

    #endregion
    #region Events

    protected virtual void OnChanged(EventArgs e)
    {
        // Copying to a local means a concurrent remove cannot null the field between the check and
        // the call.
        EventHandler handler = changedHandler;
        if (handler != null)
            SynchronizingInvoke(() => handler(this, e));
    }

    protected virtual void OnStatusChanged(EventArgs e)
    {
        EventHandler handler = statusChangedHandler;
        if (handler != null)
            SynchronizingInvoke(() =>
                handler(this, e));
    }

    #endregion
    #region Methods

    /// <summary>
    /// Folds step over the sources in list order, starting from seed. Expired and invalid sources
    /// are skipped unless the matching flag allows them. With mostRecentOnly, a source passes only
    /// when its DateGenerated is later than the last included one: dates 1, 3, 2, 4 fold over 1, 3
    /// and 4.
    /// </summary>
    private T EnumerateSources<T>(Func<LicenseDataSource, T, T> step, T seed, bool mostRecentOnly, bool includeExpired, bool includeInvalid)
    {
        T result = seed;

        DateTime mostRecent = DateTime.MinValue;
        lock (lockObject)
        {
            for (int i = 0; i < sources.Count; i++)
            {
                LicenseDataSource source = sources[i];

                bool include = !source.IsExpired || includeExpired;
                if (include)
                    include = mostRecent < source.DateGenerated || !mostRecentOnly;
                if (include)
                    include = source.IsValid || includeInvalid;
                if (include)
                {
                    if (mostRecentOnly)
                        mostRecent = source.DateGenerated;

                    result = step(source, result);
                }
            }

            return result;
        }
    }

    public bool IsFeaturePresent(int feature) =>
        activeSource.IsFeaturePresent(feature);

    /// <summary>
    /// Refreshes every source first so the selection below sees current data, and holds the lock
    /// across both steps.
    /// </summary>
    public void Refresh()
    {
        lock (lockObject)
        {
            for (int i = 0; i < sources.Count; i++)
                sources[i].Refresh();

            activeSource = GetMostAppropriateLicenseSource();
            handleStatusChanged.Raise();
        }
    }

    public Exception Validate() =>
        Validate(LicenseValidator.Default);

    public Exception Validate(params LicenseValidator[] validators) =>
        Validate((license, result) => result.ToException(license), validators);

    public Exception Validate(LicenseValidationResultTransform transform) =>
        Validate(transform, Array.Empty<LicenseValidator>());

    /// <summary>
    /// Null or empty validators fall back to the default validator, and null entries are skipped.
    /// If every entry is null, the result stays Valid and null is returned.
    /// </summary>
    public Exception Validate(LicenseValidationResultTransform transform, params LicenseValidator[] validators)
    {
        if (validators == null || validators.Length == 0)
            // Default to structural validation
            validators = new[] { LicenseValidator.Default };

        LicenseValidationResult result = LicenseValidationResult.Valid;
        
        LicenseValidator validator = null;
        for (int i = 0; i < validators.Length; i++)
        {
            validator = validators[i];
            if (validator != null)
            {
                result = validator.Validate(this);
                // Stops at the first failure, so validator is left pointing at the one that
                // produced result.
                if (result != LicenseValidationResult.Valid)
                    break;
            }
        }

        // Return no exception if the result is 'Valid'
        if (result == LicenseValidationResult.Valid)
            return null;

        // A transform may return null, and then the failing validator builds the exception itself.
        Exception exception = transform != null ? transform(this, result) : null;
        exception ??= validator.ToException(this, result);

        return exception;
    }

    internal EventAction StatusChangedEventAction =>
        handleStatusChanged;

    /// <summary>
    /// Comes from the active source, with no constructor override unlike Product.
    /// </summary>
    internal Retailer Retailer =>
        activeSource.GetRetailer();

    /// <summary>
    /// The product passed to the constructor wins, and the active source's product is used only
    /// when it is null.
    /// </summary>
    internal LicenseProduct Product =>
        product ?? activeSource.GetProduct();

    /// <summary>
    /// Gets the intial licence data soure.
    /// </summary>
    /// <returns>The intial licence data soure</returns>
    private LicenseDataSource GetMostAppropriateLicenseSource()
    {
        // Selection is purely positional: list order decides which source is active, and an empty
        // list yields a new SystemLicenseDataSource.
        LicenseDataSource result = sources.FirstOrDefault();
        result ??= new SystemLicenseDataSource();

        return result;
    }

    /// <summary>
    /// Invokes the handler through the synchronizing object when one is set and requires it.
    /// This allows a license instance to synchronize events with a GUI/main window thread etc.
    /// </summary>
    /// <param name="handler">The action to perform</param>
    private void SynchronizingInvoke(Action handler)
    {
        // With no synchronizing object, or one that reports no invoke is needed, the handler runs
        // inline on the calling thread.
        bool retrieve = synchronizingObject?.InvokeRequired ?? false;
        if (retrieve)
            // Likely an asynchronous call or across a thread boundry that needs to be synchronized
            synchronizingObject.Invoke(handler, null);
        else
            handler();
    }

    #endregion

    #region Event Handlers

    private void ChangedHandler(object sender, EventArgs e)
    {
        // Event handlers below run while lockObject is held, because OnChanged is called inside
        // the lock.
        lock (lockObject)
        {
            // For this event the sources have changed so we need to reevaluate
            activeSource = GetMostAppropriateLicenseSource();
            handleStatusChanged.Raise();
            OnChanged(e);
        }
    }

    /// <summary>
    /// Mirrors ChangedHandler but forwards to StatusChanged subscribers instead.
    /// </summary>
    private void StatusChangedHandler(object sender, EventArgs e)
    {
        lock (lockObject)
        {
            // For this event the sources have changed so we need to reevaluate
            activeSource = GetMostAppropriateLicenseSource();
            handleStatusChanged.Raise();
            OnStatusChanged(e);
        }
    }

    #endregion
}
