using IPS7Lnk.Advanced;

/// <summary>
/// Adds no members to PlcProject; it only builds a project from an IProjectDocument.
/// </summary>
internal sealed class InternalPlcProject : PlcProject
{
    internal InternalPlcProject(IProjectDocument document) : base(document)
    {
    }
}
