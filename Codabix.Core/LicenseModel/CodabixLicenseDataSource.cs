/*
 * Wraps a LicenseDataSource so that CodabixLicense can collect the inner source through
 * GetDataSource when it builds its License. The internal constructor limits derived types to this
 * assembly, and a null source is rejected.
 */
using System.Diagnostics;
using Lorvirix;
using Lorvirix.Licensing;

namespace Codabix.LicenseModel
{
    public abstract class CodabixLicenseDataSource
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly LicenseDataSource dataSource;
        #endregion

        #region Objektkonstruktion
        internal CodabixLicenseDataSource(LicenseDataSource dataSource)
        {
            Guard.DenyNull(dataSource, nameof(dataSource), false);

            this.dataSource = dataSource;
        }
        #endregion

        #region Öffentliche Methoden
        internal LicenseDataSource GetDataSource()
        {
            return this.dataSource;
        }
        #endregion
    }
}
