namespace Lorvirix.Resources
{
    /// <summary>
    /// Information about the package (project) the shared Lorvirix sources are compiled into.
    /// </summary>
    internal static class PackageInfo
    {
        /// <summary>
        /// Gets the name of the package, which is the root namespace its resources are embedded under.
        /// </summary>
        internal static string GetName() => ResourceContext.Get();
    }
}
