/*
 * Declares the managed side of the native plctag library, along with the state a tag manager keeps
 * between calls. The nested PlcTagNative class binds each native entry point with the Cdecl
 * convention. Create returns an Int32 tag id, and that id is the first argument of every later
 * read, write, status, callback and typed get or set call, through to Destroy. A static map shared
 * by all instances ties an Int32 key to a device-and-handler pair. Each instance keeps its own map
 * from connection builder to int, and Dispose follows the standard disposable pattern.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Class for EIP interface
/// </summary>
internal sealed partial class PlcTagManager : IDisposable
{

    #region Private Members

    /// <summary>
    /// Static so that a static function registered as a native callback can reach it.
    /// ConcurrentDictionary allows adds, removes and lookups from several threads without extra
    /// locking, and TryAdd on an existing key returns false instead of overwriting.
    /// </summary>
    private static readonly ConcurrentDictionary<int, (ConnectionStringBuilder tagDevice, TagEventHandler callback)>
        callbackDictionary = new ConcurrentDictionary<int, (ConnectionStringBuilder tagDevice, TagEventHandler callback)>();

    /// <summary>
    /// A plain Dictionary, so concurrent writers need outside locking. Add with a key already
    /// present throws, and matching keys relies on ConnectionStringBuilder's Equals and
    /// GetHashCode.
    /// </summary>
    private readonly Dictionary<ConnectionStringBuilder, int> plcDevices = new Dictionary<ConnectionStringBuilder, int>();

    #endregion

    #region Public Methods

    /// <summary>
    /// Dispose of EIP driver instance
    /// </summary>
    public void Dispose()
    {
        // Delegates to the Dispose(bool) overload with true, the path taken on explicit disposal.
        Dispose(true);
        // Tells the runtime not to run a finalizer for this object, so the cleanup just done is
        // not repeated.
        GC.SuppressFinalize(this);
    }

    #endregion Public Methods

    private static class PlcTagNative
    {
        [DllImport("plctag", EntryPoint = "plc_tag_shutdown", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Shutdown();

        /// <summary>
        /// Returned as IntPtr rather than string because the marshaller frees the native memory
        /// behind a returned string. Callers copy the text out themselves, for example with
        /// Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("plctag", EntryPoint = "plc_tag_decode_error", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DecodeError(Int32 errCode);

        /// <summary>
        /// The attribute string is passed as a raw pointer, so the caller must marshal it into
        /// unmanaged memory, keep it valid through the call and release it afterwards.
        /// </summary>
        [DllImport("plctag", EntryPoint = "plc_tag_create", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Create(IntPtr attrib_str, Int32 timeout);

        [DllImport("plctag", EntryPoint = "plc_tag_destroy", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Destroy(Int32 tag);

        [DllImport("plctag", EntryPoint = "plc_tag_status", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetStatus(Int32 tag);

        [DllImport("plctag", EntryPoint = "plc_tag_abort", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Abort(Int32 tag);

        /// <summary>
        /// Read and Write take the tag id plus an Int32 timeout, and each returns an Int32 status.
        /// </summary>
        [DllImport("plctag", EntryPoint = "plc_tag_read", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Read(Int32 tag, Int32 timeout);

        [DllImport("plctag", EntryPoint = "plc_tag_write", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Write(Int32 tag, Int32 timeout);

        /// <summary>
        /// Size of the tag buffer in bytes. Each typed get or set needs its offset plus the value
        /// width to fit inside it: an Int32 at offset 4 spans bytes 4 to 7, so it needs a size of
        /// at least 8.
        /// </summary>
        [DllImport("plctag", EntryPoint = "plc_tag_get_size", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetSize(Int32 tag);

        /// <summary>
        /// The target must be a static method marked UnmanagedCallersOnly with Cdecl. It takes
        /// three Int32 values (tag, event and status, as in TagCallback) and returns void. Taking
        /// its address requires an unsafe context.
        /// </summary>
        [DllImport("plctag", EntryPoint = "plc_tag_register_callback", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern Int32 RegisterCallback(Int32 tag,
            delegate* unmanaged[Cdecl]<Int32, Int32, Int32, void> tag_callback_func);
        /// <summary>
        /// Delegate form of the same three-int callback shape. A delegate instance handed to native
        /// code must stay referenced while native code can call it, or the garbage collector may
        /// collect it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void TagCallback(int tag, int event_, int status);

        [DllImport("plctag", EntryPoint = "plc_tag_unregister_callback", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 UnregisterCallback(Int32 tag);

        [DllImport("plctag", EntryPoint = "plc_tag_register_logger", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 RegisterLogger(IntPtr log_callback);

        [DllImport("plctag", EntryPoint = "plc_tag_unregister_logger", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 UnregisterLogger();

        /// <summary>
        /// Typed getters return the value itself, while setters return an Int32 status. Offsets are
        /// byte offsets into the tag buffer, and the 64- and 32-bit widths also have floating-point
        /// forms.
        /// </summary>
        [DllImport("plctag", EntryPoint = "plc_tag_get_uint64", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetUInt64(Int32 tag, Int32 offset);

        [DllImport("plctag", EntryPoint = "plc_tag_get_int64", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 GetInt64(Int32 tag, Int32 offset);

        [DllImport("plctag", EntryPoint = "plc_tag_set_uint64", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetUInt64(Int32 tag, Int32 offset, UInt64 val);

        [DllImport("plctag", EntryPoint = "plc_tag_set_int64", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetInt64(Int32 tag, Int32 offset, Int64 val);

        [DllImport("plctag", EntryPoint = "plc_tag_get_float64", CallingConvention = CallingConvention.Cdecl)]
        public static extern double GetFloat64(Int32 tag, Int32 offset);

        [DllImport("plctag", EntryPoint = "plc_tag_set_float64", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetFloat64(Int32 tag, Int32 offset, double val);

        [DllImport("plctag", EntryPoint = "plc_tag_get_uint32", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 GetUInt32(Int32 tag, Int32 offset);

        [DllImport("plctag", EntryPoint = "plc_tag_get_int32", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetInt32(Int32 tag, Int32 offset);

        [DllImport("plctag", EntryPoint = "plc_tag_set_uint32", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetUInt32(Int32 tag, Int32 offset, UInt32 val);

        [DllImport("plctag", EntryPoint = "plc_tag_set_int32", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetInt32(Int32 tag, Int32 offset, Int32 val);

        [DllImport("plctag", EntryPoint = "plc_tag_get_float32", CallingConvention = CallingConvention.Cdecl)]
        public static extern float GetFloat32(Int32 tag, Int32 offset);

        [DllImport("plctag", EntryPoint = "plc_tag_set_float32", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetFloat32(Int32 tag, Int32 offset, float val);

        [DllImport("plctag", EntryPoint = "plc_tag_get_uint16", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt16 GetUInt16(Int32 tag, Int32 offset);

        [DllImport("plctag", EntryPoint = "plc_tag_get_int16", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 GetInt16(Int32 tag, Int32 offset);

        [DllImport("plctag", EntryPoint = "plc_tag_set_uint16", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetUInt16(Int32 tag, Int32 offset, UInt16 val);

        [DllImport("plctag", EntryPoint = "plc_tag_set_int16", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetInt16(Int32 tag, Int32 offset, Int16 val);

        [DllImport("plctag", EntryPoint = "plc_tag_get_uint8", CallingConvention = CallingConvention.Cdecl)]
        public static extern byte GetUInt8(Int32 tag, Int32 offset);

        [DllImport("plctag", EntryPoint = "plc_tag_get_int8", CallingConvention = CallingConvention.Cdecl)]
        public static extern SByte GetInt8(Int32 tag, Int32 offset);

        [DllImport("plctag", EntryPoint = "plc_tag_set_uint8", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetUInt8(Int32 tag, Int32 offset, byte val);

        [DllImport("plctag", EntryPoint = "plc_tag_set_int8", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetInt8(Int32 tag, Int32 offset, SByte val);

        /// <summary>
        /// Takes a bit offset instead of a byte offset, and returns Int32 instead of bool.
        /// </summary>
        [DllImport("plctag", EntryPoint = "plc_tag_get_bit", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetBit(Int32 tag, Int32 bit_offset);

        [DllImport("plctag", EntryPoint = "plc_tag_set_bit", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetBit(Int32 tag, Int32 bit_offset, Int32 val);
    }
}
