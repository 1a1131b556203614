/*
 * Project directory under a fixed resource name that owns one CodePageFormat project file.
 * GetStoreFile returns that file whenever the requested name matches its name, ignoring case, and
 * leaves every other name to the base class lookup.
 */
using System;
using System.Diagnostics;
using IPS7Lnk.Advanced.ProjectModel;

/// <summary>
/// Represents the directory of a SIMATIC PLC project that holds the project file.
/// </summary>
internal sealed partial class SiemensProjectDirectory : ProjectStoreDirectoryBase
{
    #region 私有字段

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CodePageFormat projectFile;

    #endregion

    #region 构造函数

    public SiemensProjectDirectory(Step7ProjectStore store, PlcProjectFormat format)
        : base(store, ResourceStrings.GetString(-1055693618), format)
    {
        // Built in the constructor with this directory as its parent, so GetStoreFile always has a
        // file to compare against.
        projectFile = new CodePageFormat(this, format);
    }

    #endregion

    #region 受保护方法

    protected override PlcProjectStoreFile GetStoreFile(string name)
    {
        // OrdinalIgnoreCase compares character codes and ignores case only, so a name that differs
        // only in letter case still returns the same file instance.
        if (name.Equals(projectFile.Name, StringComparison.OrdinalIgnoreCase))
        {
            return projectFile;
        }

        return base.GetStoreFile(name);
    }

    #endregion
}
