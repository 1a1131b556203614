using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

// The dBase tables of a STEP 7 project as the project store reads them (each a SiemensStoreFileBase over a .dbf file).

// the programs of a project (an S7 program or a PLC program each: its number and name)
internal sealed class TagTableLoader : ListedRecordFile
{
    public TagTableLoader(ProjectFiles files, PlcProjectFormat format)
        : this(files, ResourceStrings.GetString(-1055694512), format)
    {
    }

    public TagTableLoader(ProjectFiles files, string name, PlcProjectFormat format)
        : base(files, name, format)
    {
    }

    protected override IEnumerable<NamedValueBase> LoadItems()
    {
        return Array.Empty<NamedValueBase>();
    }
}

internal sealed class BlockTableLoader : SiemensStoreFileBase
{
    public BlockTableLoader(ProjectFiles files, PlcProjectFormat format)
        : base(files, ResourceStrings.GetString(-1055694513), format)
    {
    }

    protected override void LoadCore()
    {
    }
}

internal sealed class ReferenceTable : SiemensStoreFileBase
{
    public ReferenceTable(ProjectArchiveStore store, PlcProjectFormat format)
        : base(store, ResourceStrings.GetString(-1055695101), format)
    {
    }

    protected override void LoadCore()
    {
    }
}

internal sealed class ProjectTableFile : SiemensStoreFileBase
{
    public ProjectTableFile(ProjectStoreBase store, PlcProjectFormat format)
        : base(store, ResourceStrings.GetString(-1055694467), format)
    {
    }

    protected override void LoadCore()
    {
    }
}

internal sealed class ProjectFieldTableFile : SiemensStoreFileBase
{
    public ProjectFieldTableFile(SingleFileProjectStore store, PlcProjectFormat format)
        : base(store, ResourceStrings.GetString(-1055694754), format)
    {
    }

    protected override void LoadCore()
    {
    }
}

internal sealed class StationTableFile : SiemensStoreFileBase
{
    public StationTableFile(CompositeProjectStore store, PlcProjectFormat format)
        : base(store, ResourceStrings.GetString(-1055693966), format)
    {
    }

    protected override void LoadCore()
    {
    }
}
