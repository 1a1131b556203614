using System;
using System.Reflection;
using IPS7Lnk.Advanced;

// The licence entries a component registers (ObservableGroup over ProjectEntryBase) and what a group tells of them.

// the assembly a group of licence entries belongs to (its name and version)
internal sealed class AssemblyInfo
{
    private readonly AssemblyName name;

    public AssemblyInfo(Assembly assembly)
    {
        Guard.NotNull(assembly, ResourceStrings.GetString(-1055697202));
        name = assembly.GetName();
    }

    public string GetName() => name.Name;

    public Version GetVersion() => name.Version;
}

// the licence state of a group of licence entries: the entry in use, asked of the group when it is read
internal sealed class LicenseInfo
{
    private readonly Func<ObservableGroup> group;

    public LicenseInfo(Func<ObservableGroup> group)
    {
        this.group = group;
    }

    public ProjectEntryBase GetEntry() => group().GetCurrent();
}

internal sealed partial class ObservableGroup
{
    public ProjectEntryBase GetCurrent() => current;

    public LicenseInfo GetLicenseInfo() => licenseInfo;

    private ObservableGroup GetInstance() => this;

    // the entry in use: the first that is neither deleted nor hidden
    private void Update()
    {
        lock (syncRoot)
        {
            current = entries.Find(entry => !entry.IsDeleted() && !entry.IsHidden());
        }
    }

    private void OnEntryChanged(object sender, EventArgs e)
    {
        Update();
        entryChanged?.Invoke(this, e);
    }

    private void OnEntryReset(object sender, EventArgs e)
    {
        Update();
        entryReset?.Invoke(this, e);
    }
}

internal abstract partial class ProjectEntryBase
{
    private EventHandler resetHandler;

    public void AddChangedHandler(EventHandler handler)
    {
        lock (syncRoot)
        {
            changedHandler += handler;
        }
    }

    public void AddResetHandler(EventHandler handler)
    {
        lock (syncRoot)
        {
            resetHandler += handler;
        }
    }
}

internal sealed partial class LicenseKind
{
    public int GetId() => id;
}

// a PLC project on a STEP 7 project store (ProjectStoreImpl): its devices and name are the store's
internal abstract class SiemensProject : PlcProject
{
    protected SiemensProject(ProjectStoreImpl store)
        : base(store)
    {
    }
}
