using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Codabix.Environment;

// Maps a network share (optionally to a local drive letter) with WNetAddConnection2 (mpr.dll, Windows only).
public partial class CodabixWindowsNetworkResource : IDisposable
{
    ~CodabixWindowsNetworkResource()
    {
        Dispose(false);
    }

    /// <summary>
    /// Connects the network share with the given credentials.
    /// </summary>
    public void Open()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        if (!OperatingSystem.IsWindows())
            throw new PlatformNotSupportedException("Network shares can only be connected on Windows.");

        if (_isConnected)
            return;

        _remoteNamePointer = Marshal.StringToHGlobalUni(_networkName);
        if (_localName != null)
            _localNamePointer = Marshal.StringToHGlobalUni(_localName);

        var netResource = new NetResource
        {
            Scope = NetResourceScope.GlobalNetwork,
            ResourceType = NetResourceType.Disk,
            DisplayType = NetResourceDisplayType.Share,
            LocalName = _localNamePointer,
            RemoteName = _remoteNamePointer,
        };

        int result = WNetAddConnection2(ref netResource, _password, _username, 0);
        if (result != 0)
        {
            FreeNames();
            throw new Win32Exception(result);
        }

        _isConnected = true;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_isDisposed)
            return;

        if (_isConnected)
        {
            // Cancel the drive mapping if there is one, else the connection to the share.
            WNetCancelConnection2(_localNamePointer != IntPtr.Zero ? _localNamePointer : _remoteNamePointer, 0, true);
            _isConnected = false;
        }

        FreeNames();
        _isDisposed = true;
    }

    private void FreeNames()
    {
        if (_localNamePointer != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_localNamePointer);
            _localNamePointer = IntPtr.Zero;
        }

        if (_remoteNamePointer != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_remoteNamePointer);
            _remoteNamePointer = IntPtr.Zero;
        }
    }

    // RESOURCEDISPLAYTYPE_*
    private enum NetResourceDisplayType
    {
        Share = 3,
    }

    // RESOURCE_* (scope)
    private enum NetResourceScope
    {
        GlobalNetwork = 2,
    }

    // RESOURCETYPE_*
    private enum NetResourceType
    {
        Disk = 1,
    }
}
