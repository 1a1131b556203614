/*
 * Wraps a license for the application and raises Changed. A CodabixLicense built from a user alone
 * has no License and answers with fixed fallbacks: valid, not evaluation, not expired, volume 1,
 * Int16.MaxValue remaining days, no features and an empty serial number. A CodabixLicense built
 * from data sources creates a License from each source's underlying LicenseDataSource and forwards
 * every query to it. The License's Changed events are re-raised as this object's Changed event
 * with empty arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Lorvirix;
using Lorvirix.Licensing;

namespace Codabix.LicenseModel
{
    public partial class CodabixLicense
    {
        #region Felder
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly License license;

        /// <summary>
        /// Not readonly because Refresh replaces it with a fresh wrapper around the license's
        /// current user.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixLicenseUser user;
        #endregion

        #region Objektkonstruktion
        public CodabixLicense(CodabixLicenseUser user)
        {
            Guard.DenyNull(user, nameof(user), false);

            this.user = user;
        }


        public CodabixLicense(Assembly owner, IEnumerable<CodabixLicenseDataSource> dataSources)
            : this()
        {
            Guard.DenyNull(dataSources, nameof(dataSources), true);

            var list = new List<LicenseDataSource>();

            // Each CodabixLicenseDataSource gives up its wrapped LicenseDataSource; the License is
            // built from these in the given order.
            foreach (var dataSource in dataSources)
                list.Add(dataSource.GetDataSource());

            this.license = new License(owner, list.ToArray());
            // Subscribing here lets HandleLicenseChanged re-raise changes of the inner license to
            // this object's listeners.
            this.license.Changed += this.HandleLicenseChanged;
            this.user = new CodabixLicenseUser(this.license.User);
        }
        #endregion

        #region Öffentliche Ereignisse
        public event EventHandler Changed;
        #endregion

        #region Öffentliche Eigenschaften
        public License License
        {
            get
            {
                return this.license;
            }
        }


        public virtual Boolean IsEvaluation
        {
            get
            {
                if (this.license == null)
                    return false;

                return this.license.IsEvaluation;
            }
        }


        public virtual Boolean IsExpired
        {
            get
            {
                if (this.license == null)
                    return false;

                return this.license.IsExpired;
            }
        }


        public virtual Boolean IsSupportExpired
        {
            get
            {
                if (this.license == null)
                    return false;

                return this.license.IsSupportExpired;
            }
        }


        public virtual Boolean IsValid
        {
            get
            {
                if (this.license == null)
                    return true;

                return this.license.IsValid;
            }
        }


        public virtual Int16 RemainingUsageDays
        {
            get
            {
                if (this.license == null)
                    return Int16.MaxValue;

                return this.license.RemainingUsageDays;
            }
        }


        public virtual String SerialNumber
        {
            get
            {
                String result;
                if (this.license == null)
                    result = null;
                else
                    result = this.license.SerialNumber;

                // A missing license or a null serial number both yield an empty string, so callers
                // never get null.
                if (result == null)
                    result = String.Empty;

                return result;
            }
        }


        public virtual CodabixLicenseUser User
        {
            get
            {
                return this.user;
            }
        }


        public virtual Int32 Volume
        {
            get
            {
                if (this.license == null)
                    return 1;

                return this.license.Volume;
            }
        }
        #endregion

        #region Öffentliche Methoden
        public virtual bool IsFeaturePresent(Int32 feature)
        {
            if (this.license == null)
                return false;

            return this.license.IsFeaturePresent(feature);
        }


        /// <summary>
        /// Without a license nothing happens. Refresh does not raise Changed itself; any
        /// notification comes through the License's Changed event.
        /// </summary>
        public virtual void Refresh()
        {
            if (this.license != null)
            {
                this.license.Refresh();
                this.user = new CodabixLicenseUser(this.license.User);
            }
        }
        #endregion

        #region Geschützte Methoden
        protected virtual void OnChanged(EventArgs e)
        {
            // The handler is read into a local once, so an unsubscription between the null check
            // and the call cannot cause a null invocation.
            var handler = this.Changed;

            if (handler == null)
                return;

            handler(this, e);
        }


        protected void RaiseChanged()
        {
            this.OnChanged(EventArgs.Empty);
        }
        #endregion

        #region Hilfsmethoden
        private void HandleLicenseChanged(Object sender, EventArgs e)
        {
            this.OnChanged(EventArgs.Empty);
        }
        #endregion
    }
}
