namespace Lorvirix.Licensing
{
    public partial class LicenseValidator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseValidator"/> class without a transform.
        /// </summary>
        public LicenseValidator()
        {
        }
    }
}
