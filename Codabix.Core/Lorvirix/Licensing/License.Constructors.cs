using System.Reflection;
using Lorvirix.ProductModel;

namespace Lorvirix.Licensing;

public partial class License
{
    /// <summary>
    /// Initializes a new instance of the <see cref="License"/> class that has no owner assembly.
    /// </summary>
    /// <param name="sources">The license data sources; the first one is the active one.</param>
    public License(params LicenseDataSource[] sources)
        : this(null, null, sources)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="License"/> class.
    /// </summary>
    /// <param name="owner">The licensed assembly (its build date is checked against the support expiry date).</param>
    /// <param name="sources">The license data sources; the first one is the active one.</param>
    public License(Assembly owner, params LicenseDataSource[] sources)
        : this(null, owner, sources)
    {
    }

    /// <summary>
    /// Returns a value indicating whether the license has the specified feature activated
    /// (same as <see cref="IsFeaturePresent(int)"/>).
    /// </summary>
    /// <param name="feature">The 1-based feature number.</param>
    public bool HasFeature(int feature) =>
        IsFeaturePresent(feature);

    /// <summary>
    /// Returns who sells the licensed product.
    /// </summary>
    internal Retailer GetRetailer() =>
        Retailer;
}
