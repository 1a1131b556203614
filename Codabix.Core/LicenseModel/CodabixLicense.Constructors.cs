namespace Codabix.LicenseModel
{
    public partial class CodabixLicense
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixLicense"/> class without a license.
        /// </summary>
        protected CodabixLicense()
        {
        }
    }
}
