/*
 * Builds and queries a file-system sandbox. CodabixAccessSecurity holds an access level and user
 * permissions, and Init turns them into CodabixFileAccessPermission entries with full,
 * separator-terminated paths sorted ordinally. GetAccessContext then walks those entries to decide
 * read and write access for a path, and throws if Init has not run first. A granted query yields a
 * CodabixFileAccessContext, which on Windows with a matching credential wraps a
 * NetworkShareConnection that callers use through RunImpersonated. Two separate checks refuse
 * outbound connections and context-sensitive resource access when their flags forbid them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Codabix.NodeConfiguration;

namespace Codabix.Security;

public class CodabixAccessSecurity
{
    #region Static Fields
    /// <summary>
    /// Folder names joined to the root directory passed to Init; they are only used for the Normal
    /// access level.
    /// </summary>
    static readonly string[] DefaultAllowedDirectories = { "Shared", "Users", "Engine", "Resources", "Extensions" };
    public static readonly string CodabixInstallDirectory;
    #endregion
    
    #region Fields
    readonly CodabixFileAccessLevel fileAccessLevel;
    readonly CodabixFileAccessPermission[] fileAccessPermissions;
    readonly bool allowOutboundConnections;
    readonly bool allowContextSensitiveResourceAccess;
    /// <summary>
    /// Null until Init runs; afterwards it holds the sorted entries that GetAccessContext scans.
    /// </summary>
    List<CodabixFileAccessPermission>? effectivePermissions;
    #endregion


    #region Constructors
    /// <summary>
    /// Resolved once per process from the directory that contains this assembly's file.
    /// </summary>
    static CodabixAccessSecurity() => CodabixInstallDirectory = new FileInfo(typeof(CodabixAccessSecurity).Assembly.Location).DirectoryName!;
    
    public CodabixAccessSecurity(CodabixFileAccessLevel fileAccessLevel = CodabixFileAccessLevel.Normal,
        IEnumerable<CodabixFileAccessPermission>? fileAccessPermissions = null,
        bool allowOutboundConnections = true, bool allowContextSensitiveResourceAccess = false)
    {
        this.fileAccessLevel = fileAccessLevel;
        // Copied into a new array so later changes to the caller's sequence have no effect; null
        // becomes an empty array.
        this.fileAccessPermissions = fileAccessPermissions?.ToArray() ?? Array.Empty<CodabixFileAccessPermission>();
        this.allowOutboundConnections = allowOutboundConnections;
        this.allowContextSensitiveResourceAccess = allowContextSensitiveResourceAccess;
    }
    #endregion


    #region Properties

    public CodabixFileAccessLevel FileAccessLevel => fileAccessLevel;
    public IReadOnlyList<CodabixFileAccessPermission> FileAccessPermissions => fileAccessPermissions;
    public bool AllowOutboundConnections => allowOutboundConnections;
    public bool AllowContextSensitiveResourceAccess => allowContextSensitiveResourceAccess;

    #endregion


    #region Methods
    
    /// <summary>
    /// Throws instead of returning a flag, so callers place it before any network request.
    /// </summary>
    public void DenyIfOutboundConnectionsNotAllowed()
    {
        if (!allowOutboundConnections) throw new InvalidOperationException("Unable to execute network requests in security sandbox.");
    }

    public void DenyIfContextSensitiveResourceAccessNotAllowed(string featureName)
    {
        if (!allowContextSensitiveResourceAccess)
            throw new InvalidOperationException($"Access to system resources are not allowed. Unable to load {featureName}.\n\nTry using the Codabix.NET toolkit to compile the analysis logic and all resources into a single binary file. Context-sensitive access to system resources is permitted in such binaries.");
    }

    internal void Init(string codabixRootDirectory)
    {
        try
        {
            var fullAccess = new List<CodabixFileAccessPermission>();

            if (fileAccessLevel == CodabixFileAccessLevel.Normal)
            {
                // always permit access to the default directories below the root directory
                if (codabixRootDirectory != null)
                {
                    foreach (var localFirstDirectory in DefaultAllowedDirectories)
                        AddPermission(fullAccess, Path.Combine(codabixRootDirectory, localFirstDirectory), CodabixFileAccess.Allow,
                            CodabixFileAccess.Allow, null, null);
                }
            }
            else if (fileAccessLevel is CodabixFileAccessLevel.Administrator or CodabixFileAccessLevel.SuperUser)
            {
                // permit the whole file system if access level is an administrative one
                AddPermission(fullAccess, null, CodabixFileAccess.Allow, CodabixFileAccess.Allow, null, null);
            }

            // user specified permissions
            if (fileAccessLevel != default(CodabixFileAccessLevel) && fileAccessLevel != CodabixFileAccessLevel.Full)
            {
                // User permissions are skipped for the Full level and for the enum's default
                // value.
                foreach (var fileAccess in fileAccessPermissions)
                    AddPermission(fullAccess, fileAccess.Path, fileAccess.ReadAccess, fileAccess.WriteAccess, fileAccess.FileCredential, fileAccess.NetworkConnectionDrive);
            }

            // The ordinal sort puts a null-path entry first and a parent before its
            // subdirectories, e.g. "C:\Data\" before "C:\Data\Logs\", so GetAccessContext sees
            // broader entries before narrower ones.
            fullAccess.Sort((x, y) => string.CompareOrdinal(x.Path, y.Path));
            effectivePermissions = fullAccess;
        }
        catch (Exception ex) when (Lorvirix.ExceptionExtensions.CanCatch(ex))
        {
            // Exceptions that Lorvirix.ExceptionExtensions.CanCatch accepts are wrapped, with the
            // original kept as the inner exception; any others propagate unchanged.
            throw new InvalidOperationException("Unable to initialize the file security sandbox: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Applies the permissions of this sandbox below the given project directory (the default directories of
    /// <see cref="CodabixFileAccessLevel.Normal"/> are taken relative to it). Must be called before access checks.
    /// </summary>
    internal void ApplyDirectoryNeedAccess(string projectDirectory) => Init(projectDirectory);

    internal CodabixFileAccessContext GetAccessContext(string path, bool requiredRead, bool requiredWrite)
    {
        if (effectivePermissions == null)
            throw new InvalidOperationException("File security sandbox must first be initialised by calling Init() before queries can be made.");
        
        var fullPath = Path.GetFullPath(path);
        // The appended separator makes the prefix test match whole directory names: for entry
        // "C:\Shared\", the path "C:\Shared\a.txt" becomes "C:\Shared\a.txt\" and matches, while
        // "C:\SharedOther" becomes "C:\SharedOther\" and does not.
        var candidate = Path.GetFullPath(path + Path.DirectorySeparatorChar);
        // Null means no entry has decided yet. An Allow sets true only while the value is still
        // null, but a None sets false at any time, so once access is revoked no later Allow
        // restores it.
        bool? read = null;
        bool? write = null;
        NetworkCredential? networkCredential = null;
        foreach (var entry in effectivePermissions)
        {
            var startsWithCaseSensitive = entry.Path == null || candidate.StartsWith(entry.Path, StringComparison.Ordinal);
            // An entry with a null path matches every candidate.
            var startsWith = startsWithCaseSensitive || entry.Path == null || candidate.StartsWith(entry.Path, StringComparison.OrdinalIgnoreCase);

            // access is only granted by matches with the exact casing
            if (startsWithCaseSensitive)
            {
                if (entry.ReadAccess == CodabixFileAccess.Allow && read == null)
                    read = true;
                if (entry.WriteAccess == CodabixFileAccess.Allow && write == null)
                    write = true;
            }
            
            // access is revoked by any match regardless of the casing
            if (startsWith)
            {
                if (entry.ReadAccess == CodabixFileAccess.None)
                    read = false;
                if (entry.WriteAccess == CodabixFileAccess.None)
                    write = false;
            }
            
            // Among case-sensitive matches, the last entry in sorted order that has a drive or a
            // credential decides: a drive entry clears the credential, otherwise that entry's
            // credential is kept.
            if (startsWithCaseSensitive)
            {
                if (entry.NetworkConnectionDrive != null)
                    networkCredential = null;
                else if (entry.FileCredential != null)
                    networkCredential = entry.FileCredential;
            }
        }

        // Only required access is checked, and a read or write value left null counts as denied.
        if (requiredRead && read != true || requiredWrite && write != true)
            throw new UnauthorizedAccessException($"Unable to access '{fullPath}' as it is blocked by the security sandbox settings.");
        // The connection is created only on Windows, and an empty domain is passed on as null.
        return new CodabixFileAccessContext((OperatingSystem.IsWindows() && networkCredential is not null)
            ? new NetworkShareConnection(networkCredential.UserName,
                networkCredential.Password, networkCredential.Domain is {Length: 0} ? null : networkCredential.Domain)
            : null);
    }

    static void AddPermission(List<CodabixFileAccessPermission> fullAccess, string? path,
        CodabixFileAccess? readAccess, CodabixFileAccess? writeAccess, NetworkCredential? networkCredential,
        string? networkConnectionDrive)
    {
        // Normalised the same way as the candidate in GetAccessContext, so both paths compare with
        // the same trailing separator; a null path stays null and matches everything.
        path = path is null ? null : Path.GetFullPath(path + Path.DirectorySeparatorChar);

        fullAccess.Add(new CodabixFileAccessPermission(path, readAccess, writeAccess, networkCredential,
            networkConnectionDrive));

        // add a separate entry for resolving the volume path of the network drive
        if (!string.IsNullOrEmpty(networkConnectionDrive))
            fullAccess.Add(new CodabixFileAccessPermission(Path.GetFullPath(networkConnectionDrive + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar), readAccess, writeAccess, networkCredential,
                networkConnectionDrive));
    }

    #endregion

}

/// <summary>
/// Carries the optional network-share connection chosen by GetAccessContext; without one, work runs
/// directly in the caller's context.
/// </summary>
public class CodabixFileAccessContext
{
    readonly NetworkShareConnection? networkConnection;

    internal CodabixFileAccessContext(NetworkShareConnection? networkConnectionManager) => networkConnection = networkConnectionManager;

    /// <summary>
    /// Shared instance with no connection, for callers that need no impersonation.
    /// </summary>
    static readonly CodabixFileAccessContext empty = new(null);
    public static CodabixFileAccessContext Empty => empty;


    public bool IsEmpty => networkConnection == null;

    public void RunImpersonated(Action action)
    {
        if (networkConnection != null)
            networkConnection.Run(action);
        else
            action();
    }

    public T RunImpersonated<T>(Func<T> func)
    {
        if (networkConnection == null)
            return func();

        // The lambda assigns the local so that the value produced inside Run can be returned
        // afterwards.
        T result = default!;
        networkConnection.Run(() => result = func());
        return result;
    }
}

/// <summary>
/// Immutable entry; Init stores copies with normalised paths, and a null read or write access
/// neither grants nor revokes anything in GetAccessContext.
/// </summary>
[DebuggerDisplay("Path = {Path}")]
public class CodabixFileAccessPermission
{
    readonly string? path;
    readonly CodabixFileAccess? readAccess;
    readonly CodabixFileAccess? writeAccess;
    readonly NetworkCredential? fileCredential;
    readonly string? networkConnectionDrive;
    
    public CodabixFileAccessPermission(string? path, CodabixFileAccess? readAccess, CodabixFileAccess? writeAccess, NetworkCredential? fileCredential = null, string? networkConnectionDrive = null)
    {
        this.path = path;
        this.readAccess = readAccess;
        this.writeAccess = writeAccess;
        this.fileCredential = fileCredential;
        this.networkConnectionDrive = networkConnectionDrive;
    }

    public string? Path => path;
    public CodabixFileAccess? ReadAccess => readAccess;
    public CodabixFileAccess? WriteAccess => writeAccess;
    public NetworkCredential? FileCredential => fileCredential;
    public string? NetworkConnectionDrive => networkConnectionDrive;
}
