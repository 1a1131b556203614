using IPS7Lnk.Advanced;

/// <summary>
/// Like InternalPlcProject, but built from an IProjectLibrary instead of a document.
/// </summary>
internal sealed class ProjectHandle : PlcProject
{
    internal ProjectHandle(IProjectLibrary library) : base(library)
    {
    }
}
