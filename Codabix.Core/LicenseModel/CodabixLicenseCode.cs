/*
 * Holds the one license code store that all instances share, built once in the static constructor.
 * The store is composed of an environment store keyed "Codabix:License" built around a JSON file
 * store for "license.code" with the OEM retailer.
 */
using System.Diagnostics;
using Lorvirix.Licensing;
using Lorvirix.ProductModel;

namespace Codabix.LicenseModel
{
    public partial class CodabixLicenseCode : CodabixLicenseDataSource
    {
        #region Felder
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly ILicenseCodeStore licenseCodeStore;
        #endregion

        #region Objektkonstruktion
        static CodabixLicenseCode()
        {
            var retailer = Retailer.Oem;

            CodabixLicenseCode.licenseCodeStore = new LicenseCodeEnvironmentStore("Codabix:License", new LicenseCodeJsonFileStore("license.code", retailer));
        }
        #endregion

        #region Öffentliche Eigenschaften
        public static ILicenseCodeStore CodabixLicenseStore
        {
            get
            {
                return CodabixLicenseCode.licenseCodeStore;
            }
        }
        #endregion
    }
}
