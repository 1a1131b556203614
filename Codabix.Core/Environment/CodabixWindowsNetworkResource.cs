/*
 * Holds a network share path, credentials and an optional local device name for a Windows
 * connection that is opened through WNetAddConnection2W and ended through WNetCancelConnection2W
 * in mpr.dll. The NetResource struct is passed by reference and uses sequential Unicode layout so
 * it matches the native NETRESOURCE record. Its two name fields are raw pointers, like the two
 * pointer fields kept on each instance. Dispose follows the standard pattern: it calls the bool
 * overload and then suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;

namespace Codabix.Environment;

public partial class CodabixWindowsNetworkResource
{
    private readonly string _networkName;

    private readonly string _username;

    private readonly string _password;

    private readonly string _localName;

    private bool _isConnected;

    private bool _isDisposed;

    private IntPtr _localNamePointer;

    private IntPtr _remoteNamePointer;

    public CodabixWindowsNetworkResource(string networkName, string username, string password, string localName = null)
    {
        _networkName = networkName;
        _username = username;
        _password = password;
        _localName = localName;
    }

    [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2W", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int WNetAddConnection2([In] ref NetResource netResource, string password, string username, int flags);

    /// <summary>
    /// The force flag tells Windows whether to drop the connection even when files on it are still
    /// open.
    /// </summary>
    [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2W", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int WNetCancelConnection2(IntPtr name, int flags, bool force);

    public void Dispose()
    {
        Dispose(true);
        // Suppressing finalization stops the finalizer from running cleanup a second time after an
        // explicit Dispose.
        GC.SuppressFinalize(this);
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NetResource
    {
        /// <summary>
        /// Fields are mapped by position under sequential layout, so this order must stay the same
        /// as in NETRESOURCE.
        /// </summary>
        public NetResourceScope Scope;

        public NetResourceType ResourceType;

        public NetResourceDisplayType DisplayType;

        public int Usage;

        /// <summary>
        /// IntPtr fields are copied as they are during marshaling, so the memory they point to must
        /// be allocated and freed by this class.
        /// </summary>
        public IntPtr LocalName;

        public IntPtr RemoteName;

        public string Comment;

        public string Provider;
    }
}
