/*
 * Represents a project store directory that owns one binary record file and exposes the records
 * read from it. GetStoreFile returns that file when the requested name matches its name, ignoring
 * case, and passes every other name to the base. LoadCore clears the record list, runs the base
 * load, then fills the list from the record file's addresses.
 */
using System;
using System.Collections.Generic;

internal sealed partial class ProjectStoreFolder
    : ProjectStoreDirectoryBase
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private List<NamedRecordBase> records;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private TagReadOnlyList readOnlyRecords;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private BinaryRecordFile recordFile;

    public ProjectStoreFolder(Step7ProjectStore project, IPS7Lnk.Advanced.ProjectModel.PlcProjectFormat projectFormat)
        : base(project, ResourceStrings.caa(-1055694045), projectFormat)
    {
        recordFile = new BinaryRecordFile(this, projectFormat);
        records = new List<NamedRecordBase>();
        readOnlyRecords = new TagReadOnlyList(records);
    }

    protected override IPS7Lnk.Advanced.ProjectModel.PlcProjectStoreFile GetStoreFile(string pathFileName)
    {
        // The comparison ignores case, so the record file is found however the path's letters are
        // cased.
        if (pathFileName.Equals(recordFile.Name, StringComparison.OrdinalIgnoreCase))
        {
            return recordFile;
        }

        return base.GetStoreFile(pathFileName);
    }

    protected override void LoadCore()
    {
        // Clearing before the base load means an exception there leaves the list empty rather than
        // holding stale records.
        records.Clear();

        base.LoadCore();

        records.AddRange(recordFile.GetAddresses());
    }
}
