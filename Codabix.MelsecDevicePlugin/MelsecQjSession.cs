/*
 * Holds the connection parameters for a Melsec QJ controller and declares the entry points of the
 * native library codabix-melsecqjdll. These entry points open a connection, read and write words,
 * double words, reals and bits, close the connection and report error codes. The static
 * constructor calls NativeMethods.EnsureLoaded before the type is first used, so the library is
 * loaded before any instance exists. The constructor only stores the parameters, and handle starts
 * as null. Dispose follows the standard pattern: it delegates to Dispose(bool) and then suppresses
 * finalization.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal sealed partial class MelsecQjSession : IDisposable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string ipAddress;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int port;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly PlcOptions options;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int commandMessage;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int timeout;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int connectTimeoutMilliseconds;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int readTimeoutMilliseconds;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int writeTimeoutMilliseconds;

    /// <summary>
    /// Every NativeMethods entry point except Open takes this handle as its first argument. It is
    /// null after construction.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int? handle;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool disposed;

    /// <summary>
    /// The runtime runs this once, before the first use of the type, so the native library is
    /// loaded ahead of any P/Invoke call.
    /// </summary>
    static MelsecQjSession()
    {
        NativeMethods.EnsureLoaded();
    }

    /// <summary>
    /// Makes no native call, so constructing a session cannot fail because of the controller or the
    /// network.
    /// </summary>
    public MelsecQjSession(string ipAddress, int port, PlcOptions options, int commandMessage = 0, int timeout = 255, int connectTimeoutMilliseconds = 5000, int readTimeoutMilliseconds = 5000, int writeTimeoutMilliseconds = 5000)
    {
        this.ipAddress = ipAddress;
        this.port = port;
        this.options = options;
        this.commandMessage = commandMessage;
        this.timeout = timeout;
        this.connectTimeoutMilliseconds = connectTimeoutMilliseconds;
        this.readTimeoutMilliseconds = readTimeoutMilliseconds;
        this.writeTimeoutMilliseconds = writeTimeoutMilliseconds;
    }

    /// <summary>
    /// Dispose(true) releases the resources, and SuppressFinalize keeps the finalizer from running
    /// afterwards.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    internal static partial class NativeMethods
    {
        /// <summary>
        /// This is the only entry point without a handle parameter. The ANSI setting marshals the
        /// IP address as a narrow character string.
        /// </summary>
        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJOpen", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int Open(string ipAddress, int port, int options, int commandMessage, int timeout, int connectTimeout, int readTimeout, int writeTimeout);

        /// <summary>
        /// The read and write imports share one signature: handle, device code, start address,
        /// element count and an unmanaged buffer pointer. The caller must supply a buffer large
        /// enough for count elements.
        /// </summary>
        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJRdW", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int ReadWords(int handle, int deviceCode, int address, int count, nint buffer);

        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJWrW", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int WriteWords(int handle, int deviceCode, int address, int count, nint buffer);

        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJRdDW", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int ReadDoubleWords(int handle, int deviceCode, int address, int count, nint buffer);

        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJWrDW", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int WriteDoubleWords(int handle, int deviceCode, int address, int count, nint buffer);

        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJRdReal", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int ReadReal(int handle, int deviceCode, int address, int count, nint buffer);

        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJWrReal", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int WriteReal(int handle, int deviceCode, int address, int count, nint buffer);

        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJRdBit", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int ReadBits(int handle, int deviceCode, int address, int count, nint buffer);

        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJWrBit", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int WriteBits(int handle, int deviceCode, int address, int count, nint buffer);

        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJClose", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int Close(int handle);

        /// <summary>
        /// Returns error diagnostics for the given handle, as does GetSocketError.
        /// </summary>
        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJGetLastErrCode", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int GetLastErrorCode(int handle);

        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJGetSockErr", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int GetSocketError(int handle);

        /// <summary>
        /// Only this import declares Cdecl explicitly. The others use the platform's default
        /// calling convention.
        /// </summary>
        [DllImport("codabix-melsecqjdll", EntryPoint = "MQJGetSystemInfo", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetSystemInfo(int handle, nint buffer);
    }
}
