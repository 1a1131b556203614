using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

/// <summary>
/// A base class for directories of a SIMATIC PLC project store.
/// </summary>
internal abstract class ProjectStoreDirectoryBase : SiemensProjectStoreDirectory
{
    /// <summary>
    /// The first constructor opens a directory on the storage itself; the second opens one named
    /// under a parent.
    /// </summary>
    protected ProjectStoreDirectoryBase(PlcProjectStorage storage, PlcProjectFormat format)
        : base(storage, format)
    {
    }

    protected ProjectStoreDirectoryBase(ProjectStoreDirectoryBase parent, string name, PlcProjectFormat format)
        : base(parent, name, format)
    {
    }
}
