using System.Collections.ObjectModel;

namespace Lorvirix.Licensing;

/// <summary>
/// The read-only list of the data sources of a <see cref="License"/>.
/// </summary>
[Preserve]
public sealed class LicenseDataSourceCollection : ReadOnlyCollection<LicenseDataSource>
{
    internal LicenseDataSourceCollection(IList<LicenseDataSource> sources)
        : base(sources)
    {
    }
}
