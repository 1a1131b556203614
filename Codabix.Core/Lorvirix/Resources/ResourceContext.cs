namespace Lorvirix.Resources
{
    /// <summary>
    /// The resource context of the project the shared Lorvirix sources are compiled into: resource designer files are
    /// embedded under the project's root namespace (see <see cref="PackageResources"/>).
    /// </summary>
    internal static class ResourceContext
    {
        /// <summary>
        /// The root namespace of this project (Codabix.Core).
        /// </summary>
        internal const string RootNamespace = "Codabix";

        /// <summary>
        /// Gets the root namespace under which this project's resources are embedded.
        /// </summary>
        internal static string Get() => RootNamespace;
    }
}
