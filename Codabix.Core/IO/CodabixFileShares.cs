/*
 * Supplies FileShare.Delete on Windows and FileShare.None elsewhere, so callers can OR it into a
 * share mode on any platform.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;

namespace Codabix.IO;

public static class CodabixFileShares
{
    #region Members
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly FileShare delete;
    #endregion

    #region Constructors
    static CodabixFileShares()
    {
        delete = OperatingSystem.IsWindows() ? FileShare.Delete : FileShare.None;
    }
    #endregion

    #region Properties
    public static FileShare Delete => delete;
    #endregion
}
