using System.Diagnostics;

namespace Lorvirix.Licensing;

/// <summary>
/// The product a license is issued for.
/// </summary>
[DebuggerDisplay("Name = [{Name}]")]
[Preserve]
internal class LicenseProduct
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseProduct"/> class.
    /// </summary>
    /// <param name="id">The product ID.</param>
    /// <param name="name">The product name.</param>
    internal LicenseProduct(Guid id, string name)
    {
        Id = id;
        Name = name ?? string.Empty;
    }

    /// <summary>
    /// Gets the product ID.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// Gets the product name.
    /// </summary>
    public string Name { get; }

    /// <inheritdoc />
    public override string ToString() => Name;
}

/// <summary>
/// The product information of a license data source that names no product (<see cref="pa"/>).
/// </summary>
[Preserve]
internal sealed class ar : LicenseProduct
{
    /// <summary>
    /// The product information of a data source that names no product: no ID and no name.
    /// </summary>
    internal static readonly ar pa = new ar();

    private ar()
        : base(Guid.Empty, string.Empty)
    {
    }
}

/// <summary>
/// Internal helpers of <see cref="LicenseDataSource"/>.
/// </summary>
internal static class LicenseDataSourceExtensions
{
    /// <summary>
    /// Returns the product the data source is issued for.
    /// </summary>
    internal static LicenseProduct GetProduct(this LicenseDataSource source) => source.GetProductInfo();
}
