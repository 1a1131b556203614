using System.Diagnostics;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

/// <summary>
/// Provides a factory for SIMATIC PLC projects.
/// </summary>
internal sealed partial class StoreProviderProjectFactory : IPlcProjectFactory
{
    private StoreProviderProjectFactory()
    { }

    /// <summary>
    /// Creates a SIMATIC PLC project from a store.
    /// </summary>
    /// <param name="store">The store of the PLC project.</param>
    /// <returns>A <see cref="PlcProject"/> object for the specified store, or <c>null</c> if the format is unsupported.</returns>
    public PlcProject Create(IPlcProjectStore store)
    {
        switch (store)
        {
            case IProjectStoreProvider provider:
                return new LocalPlcProject(provider);
            default:
                return null;
        }
    }

    #region 静态成员

    /// <summary>
    /// The instance of the current object.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static StoreProviderProjectFactory instance;
    #endregion
}
