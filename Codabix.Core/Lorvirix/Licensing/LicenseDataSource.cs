using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Lorvirix.ProductModel;

namespace Lorvirix.Licensing
{
    /// <summary>
    /// Represents the location where license data is stored.
    /// </summary>
    [Preserve]
    public abstract class LicenseDataSource
    {
        #region Internal methods

        /// <summary>
        /// Base sources report the OEM retailer unless a derived class overrides this.
        /// </summary>
        internal virtual Retailer GetRetailer() => Retailer.Oem;

        internal virtual ar GetProductInfo() => ar.pa;

        #endregion Internal methods

        #region Private fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyDictionary<string, object> metadata;

        /// <summary>
        /// Exposed to derived classes through SyncRoot so their overrides can take the same lock as
        /// the Has* and Remaining* getters here.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object syncRoot;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler changed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler statusChanged;

        #endregion Private fields

        #region Public events

        /// <summary>
        /// Occurs when the license data source has changed.
        /// </summary>
        public event EventHandler Changed
        {
            // Lock-free subscribe combines with the delegate read earlier and stores the result
            // only if the field still holds that delegate. If another thread changed it meanwhile,
            // the loop retries with the newer value so no subscription is lost.
            add
            {
                EventHandler handler = changed;
                EventHandler comparand;

                do
                {
                    comparand = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref changed, newHandler, comparand);
                }
                while (handler != comparand);
            }
            // Same compare-and-swap loop as add; removing a handler that is not subscribed leaves
            // the delegate unchanged.
            remove
            {
                EventHandler handler = changed;
                EventHandler comparand;

                do
                {
                    comparand = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref changed, newHandler, comparand);
                }
                while (handler != comparand);
            }
        }

        /// <summary>
        /// Occurs when the license data source status has changed.
        /// </summary>
        public event EventHandler StatusChanged
        {
            // Same retry loop as Changed, applied to the status delegate.
            add
            {
                EventHandler handler = statusChanged;
                EventHandler comparand;

                do
                {
                    comparand = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref statusChanged, newHandler, comparand);
                }
                while (handler != comparand);
            }
            // Same retry loop as Changed, applied to the status delegate.
            remove
            {
                EventHandler handler = statusChanged;
                EventHandler comparand;

                do
                {
                    comparand = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref statusChanged, newHandler, comparand);
                }
                while (handler != comparand);
            }
        }

        #endregion Public events

        #region Protected constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseDataSource"/> class.
        /// </summary>
        protected LicenseDataSource()
        {
            syncRoot = new object();

            // Empty and never filled here; Metadata and Options both return this same instance
            // unless overridden.
            this.metadata = new Dictionary<string, object>();
        }

        #endregion Protected constructors

        #region Protected properties

        /// <summary>
        /// Gets the object used to synchronize access to the license data source.
        /// </summary>
        protected object SyncRoot => syncRoot;

        #endregion Protected properties

        #region Public properties

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public abstract long ID { get; }
        
        /// <summary>
        /// Gets a value indicating whether the current license data source is an evaluation.
        /// </summary>
        public abstract bool IsEvaluation { get; }

        /// <summary>
        /// Gets a value indicating whether the current license data source is a subscription license.
        /// </summary>
        public abstract bool IsSubscription { get; }

        /// <summary>
        /// Gets the serial number if the license data source has one.
        /// </summary>
        public abstract string SerialNumber { get; }

        /// <summary>
        /// Gets the date when the product support expires.
        /// </summary>
        public abstract DateTime SupportExpiryDate { get; }

        /// <summary>
        /// Gets the user who ordered the license.
        /// </summary>
        public abstract LicenseUser User { get; }

        /// <summary>
        /// Gets the number of instances that are in use.
        /// </summary>
        public virtual short CurrentInstances => 0;

        /// <summary>
        /// Gets the number of minutes that the product has been running.
        /// </summary>
        public virtual short CurrentRuntime => 0;

        /// <summary>
        /// Gets the number of days that the product has been used.
        /// </summary>
        public virtual short CurrentUsageDays => 0;

        /// <summary>
        /// Gets the date when the license data source expires.
        /// </summary>
        public virtual DateTime DateExpires => DateTime.MaxValue;

        /// <summary>
        /// Gets the date when the license data source was generated.
        /// </summary>
        public virtual DateTime DateGenerated => DateTime.MinValue;

        /// <summary>
        /// Gets the date when the license data source was last used.
        /// </summary>
        public virtual DateTime DateLastUsed => DateTime.MinValue;

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description => GetProductInfo()?.ToString();

        /// <summary>
        /// Gets a value indicating whether changes to the system date are detected.
        /// </summary>
        public virtual bool DetectDateRollback => false;

        /// <summary>
        /// Gets a value indicating whether tampering with license data is checked.
        /// </summary>
        public virtual bool EnableTamperChecking => false;

        /// <summary>
        /// Gets a value indicating whether a valid value is set for <see cref="DateExpires"/>.
        /// </summary>
        public virtual bool HasDateExpires
        {
            get
            {
                // DateTime.MinValue and DateTime.MaxValue both mean "not set", so the default
                // DateExpires of MaxValue reports false.
                lock(syncRoot)
                {
                    DateTime dateExpires = DateExpires;

                    return (dateExpires > DateTime.MinValue) && (dateExpires < DateTime.MaxValue);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a valid value is set for <see cref="IsEvaluation"/>.
        /// </summary>
        public virtual bool HasIsEvaluation => IsEvaluation;

        /// <summary>
        /// Gets a value indicating whether a valid value is set for <see cref="IsSubscription"/>.
        /// </summary>
        public virtual bool HasIsSubscription => IsSubscription;

        /// <summary>
        /// Gets a value indicating whether a valid value is set for <see cref="MachineCode"/>.
        /// </summary>
        public virtual bool HasMachineCode
        {
            get
            {
                lock(syncRoot)
                {
                    byte[] machineCode = MachineCode;

                    // An empty array or one made only of zero bytes counts as no machine code;
                    // bytes cannot be negative, so b <= 0 matches only zero.
                    return ((machineCode != null) && (machineCode.Length > 0) && !machineCode.All(b => b <= 0));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a valid value is set for <see cref="MaxInstances"/>.
        /// </summary>
        public virtual bool HasMaxInstances
        {
            get
            {
                lock(syncRoot)
                {
                    short maxInstances = MaxInstances;

                    // A limit counts as set only in 1..32766; 0, negatives and the default
                    // short.MaxValue all mean unlimited.
                    return (maxInstances > 0) && (maxInstances < short.MaxValue);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the number of instances has been exceeded.
        /// </summary>
        public virtual bool HasMaxInstancesExceeded
        {
            get
            {
                // Monitor locks are reentrant, so calling HasMaxInstances, which locks syncRoot
                // again on the same thread, does not block.
                lock(syncRoot)
                {
                    if (HasMaxInstances)
                    {
                        // The short values are subtracted as int, so this cannot wrap. The limit
                        // is exceeded only when more instances run than allowed: 3 - 4 = -1 is
                        // exceeded, 3 - 3 = 0 is not.
                        return (MaxInstances - CurrentInstances) < 0;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a valid value is set for <see cref="MaxRuntime"/>.
        /// </summary>
        public virtual bool HasMaxRuntime
        {
            get
            {
                lock(syncRoot)
                {
                    short maxRuntime = MaxRuntime;

                    return (maxRuntime > 0) && (maxRuntime < short.MaxValue);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a valid value is set for <see cref="MaxUsageDays"/>.
        /// </summary>
        public virtual bool HasMaxUsageDays
        {
            get
            {
                lock(syncRoot)
                {
                    short maxUsageDays = MaxUsageDays;

                    return (maxUsageDays > 0) && (maxUsageDays < short.MaxValue);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a valid value is set for <see cref="SupportExpiryDate"/>.
        /// </summary>
        public virtual bool HasSupportExpiryDate
        {
            get
            {
                lock(syncRoot)
                {
                    DateTime supportExpiryDate = SupportExpiryDate;

                    // Same sentinel rule as HasDateExpires; the base class gives SupportExpiryDate
                    // no default.
                    return (supportExpiryDate > DateTime.MinValue) && (supportExpiryDate < DateTime.MaxValue);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the number of usage days has been exhausted.
        /// </summary>
        public virtual bool IsExpired
        {
            get
            {
                lock(syncRoot)
                {
                    // Without a usage-day limit a source never counts as expired through this
                    // property.
                    if (HasMaxUsageDays)
                    {
                        return RemainingUsageDays == 0;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current state is valid.
        /// </summary>
        public virtual bool IsValid 
        { 
            get
            {
                lock(syncRoot)
                {
                    // Masks out DebuggerDetected so an attached debugger alone does not make the
                    // state invalid, while any other flag added by Status does.
                    return (Status & ~LicenseStatus.DebuggerDetected) == LicenseStatus.Valid;
                }
            }
        }

        /// <summary>
        /// Gets the machine code if the license data source has one.
        /// </summary>
        public virtual byte[] MachineCode => Array.Empty<byte>();

        /// <summary>
        /// Gets the Base64 encoded string of the machine code from the license data source.
        /// </summary>
        public virtual string MachineCodeAsString
        {
            get
            {
                lock(syncRoot)
                {
                    byte[] machineCode = MachineCode;

                    // All returns true for an empty array, so null, empty and all-zero codes give
                    // an empty string rather than Base64 text.
                    if ((machineCode == null) || machineCode.All(b => b <= 0))
                    {
                        return string.Empty;
                    }

                    return Convert.ToBase64String(machineCode);
                }            
            }
        }

        /// <summary>
        /// Gets the maximum number of instances that may be used in parallel.
        /// </summary>
        public virtual short MaxInstances => short.MaxValue;

        /// <summary>
        /// Gets the maximum number of minutes that the product may run.
        /// </summary>
        public virtual short MaxRuntime => short.MaxValue;

        /// <summary>
        /// Gets the maximum number of days that the product may be used until it expires.
        /// </summary>
        public virtual short MaxUsageDays => short.MaxValue;

        /// <summary>
        /// Gets the read-only metadata.
        /// </summary>
        public virtual IReadOnlyDictionary<string, object> Metadata => metadata;

        /// <summary>
        /// Gets the name.
        /// </summary>
        public virtual string Name => GetProductInfo()?.ToString();

        /// <summary>
        /// Gets the read-only options.
        /// </summary>
        public virtual IReadOnlyDictionary<string, object> Options => metadata;

        /// <summary>
        /// Gets the number of remaining instances.
        /// </summary>
        public virtual short RemainingInstances
        {
            get
            {
                lock(syncRoot)
                {
                    if (HasMaxInstances)
                    {
                        // Negative when more instances are in use than allowed, for example 3 - 5
                        // = -2. With no limit the result is short.MaxValue.
                        return (short)(MaxInstances - CurrentInstances);
                    }

                    return short.MaxValue;
                }
            }
        }

        /// <summary>
        /// Gets the number of remaining runtime minutes.
        /// </summary>
        public virtual short RemainingRuntime
        {
            get
            {
                lock(syncRoot)
                {
                    if (HasMaxRuntime)
                    {
                        // Same rule as RemainingInstances, counted in minutes: MaxRuntime 60 with
                        // CurrentRuntime 45 leaves 15.
                        return (short)(MaxRuntime - CurrentRuntime);
                    }

                    return short.MaxValue;
                }
            }
        }

        /// <summary>
        /// Gets the number of days the product can still be used.
        /// </summary>
        public virtual short RemainingUsageDays
        {
            get
            {
                lock(syncRoot)
                {
                    if (HasMaxUsageDays)
                    {
                        // MaxUsageDays 30 with CurrentUsageDays 30 gives 0, which IsExpired and
                        // Status treat as used up.
                        return (short)(MaxUsageDays - CurrentUsageDays);
                    }

                    return short.MaxValue;
                }
            }
        }

        /// <summary>
        /// Gets the status of the license data source.
        /// </summary>
        public virtual LicenseStatus Status
        {
            // Not locked itself; callers such as IsValid hold syncRoot, and the nested getters
            // lock it again on the same thread.
            get
            {
                LicenseStatus status = LicenseStatus.Valid;

                // Only records the debugger; IsValid ignores this flag.
                if (Debugger.IsAttached)
                {
                    status |= LicenseStatus.DebuggerDetected;
                }

                if (IsExpired)
                {
                    status |= LicenseStatus.Expired;
                }

                // Evaluation sources get EvaluationExpired in addition to Expired, never instead
                // of it.
                if (IsEvaluation && IsExpired)
                {
                    status |= LicenseStatus.EvaluationExpired;
                }

                if (HasMaxInstancesExceeded)
                {
                    status |= LicenseStatus.InstancesExceeded;
                }

                // In the base class this is the same test as IsExpired, so UsageDaysExceeded and
                // Expired are set together unless a derived class overrides either.
                if (HasMaxUsageDays && RemainingUsageDays == 0)
                {
                    status |= LicenseStatus.UsageDaysExceeded;
                }

                // The && short-circuits, so IsMachineCodeValid is consulted here only when a
                // machine code is present, and sources without one get no MachineCodeInvalid flag.
                if (HasMachineCode && !IsMachineCodeValid())
                {
                    status |= LicenseStatus.MachineCodeInvalid;
                }

                return status;
            }
        }

        /// <summary>
        /// Gets a value indicating whether branding should be suppressed.
        /// </summary>
        public virtual bool UseNoBranding => false;

        /// <summary>
        /// Gets a value indicating whether validation is available at design-time for this license data source.
        /// </summary>
        public virtual bool ValidAtDesignTime => true;

        /// <summary>
        /// Gets a value indicating whether validation is available at run-time for this license data source.
        /// </summary>
        public virtual bool ValidAtRunTime => true;
        
        /// <summary>
        /// Gets the volume of the license.
        /// </summary>
        public virtual int Volume => 1;

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Returns the local machine codes.
        /// </summary>
        /// <returns>
        /// The local machine codes.
        /// </returns>
        public abstract IEnumerable<byte[]> GetLocalMachineCodes();

        /// <summary>
        /// Returns the Base64-encoded string of the first local machine code.
        /// </summary>
        /// <returns>
        /// The Base64-encoded string of the first local machine code.
        /// </returns>
        public virtual string GetLocalMachineCodeAsString() => Convert.ToBase64String(GetLocalMachineCodes().First());

        /// <summary>
        /// Returns a value indicating whether the machine code in the license data source matches the machine.
        /// </summary>
        public abstract bool IsMachineCodeValid();

        /// <summary>
        /// Returns a value indicating whether a feature option is activated.
        /// </summary>
        /// <param name="feature">The feature option</param>
        /// <returns>
        /// <see langword="true"/> if the feature option is activated or <see langword="false"/> if not.
        /// </returns>
        public virtual bool IsFeaturePresent(int feature) => false;

        /// <summary>
        /// Refreshes the license data source.
        /// </summary>
        public virtual void Refresh() { }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing) { }

        /// <summary>
        /// Raises the <see cref="Changed"/> event.
        /// </summary>
        /// <param name="e">
        /// An <see cref="EventArgs"/> that contains the event data.
        /// </param>
        protected virtual void OnChanged(EventArgs e)
        {
            // Copying to a local first means a concurrent unsubscribe that sets the field to null
            // between the check and the call cannot cause a NullReferenceException.
            EventHandler handler = changed;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="StatusChanged"/> event.
        /// </summary>
        /// <param name="e">
        /// An <see cref="EventArgs"/> that contains the event data.
        /// </param>
        protected virtual void OnStatusChanged(EventArgs e)
        {
            // Same local copy as OnChanged.
            EventHandler handler = statusChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion Protected methods
    }
}
