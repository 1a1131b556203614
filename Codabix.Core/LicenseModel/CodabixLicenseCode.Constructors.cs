using Lorvirix.Licensing;

namespace Codabix.LicenseModel
{
    public partial class CodabixLicenseCode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixLicenseCode"/> class for a license code.
        /// </summary>
        /// <param name="code">The license code.</param>
        public CodabixLicenseCode(LicenseCode code)
            : base(code)
        {
        }
    }
}
