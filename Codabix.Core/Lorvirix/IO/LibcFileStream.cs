using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Lorvirix.IO;

/// <summary>
/// Represents a stream wrapper around the underlying libc file handle returned by <c>open</c>.
/// </summary>
public partial class LibcFileStream
    : Stream
{
    private readonly int handle;
    private readonly bool readable;
    private readonly bool writable;
    private bool disposed;

    private LibcFileStream(int handle, bool readable, bool writable)
    {
        this.handle = handle;
        this.readable = readable;
        this.writable = writable;
    }

    /// <summary>
    /// Gets a value indicating whether the current stream supports reading.
    /// </summary>
    /// <value><see langword="true"/> if the stream supports reading; otherwise, <see langword="false"/>.</value>
    public override bool CanRead =>
        readable;

    /// <summary>
    /// Gets a value indicating whether the current stream supports writing.
    /// </summary>
    /// <value><see langword="true"/> if the stream supports writing; otherwise, <see langword="false"/>.</value>
    public override bool CanWrite =>
        writable;

    /// <summary>
    /// Gets a value indicating whether the current stream supports seeking.
    /// </summary>
    /// <value><see langword="true"/> if the stream supports seeking; otherwise, <see langword="false"/>.</value>
    public override bool CanSeek
    {
        get
        {
            ThrowIfDisposed();
            try
            {
                _ = Seek(0, SeekOrigin.Current);
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Gets the length of the stream, in bytes.
    /// </summary>
    /// <value>The length of the stream.</value>
    public override long Length
    {
        get
        {
            ThrowIfDisposed();
            var position = Position;
            var length = Seek(0, SeekOrigin.End);
            Position = position;
            return length;
        }
    }

    /// <summary>
    /// Gets or sets the current position within the stream.
    /// </summary>
    /// <value>The current position within the stream.</value>
    public override long Position
    {
        get => Seek(0, SeekOrigin.Current);
        set => Seek(value, SeekOrigin.Begin);
    }

    /// <summary>
    /// Opens a file in the specified mode.
    /// </summary>
    /// <param name="fileName">The file to be opened.</param>
    /// <param name="openMode">The attributes and access required to open the file.</param>
    /// <returns>An open <see cref="LibcFileStream"/> on the specified path with the requested access.</returns>
    public static LibcFileStream Open(string fileName, LibcFileOpenMode openMode)
    {
        var handle = Native.Open(fileName, (int)openMode);
        ThrowIfFailed(handle);
        return new LibcFileStream(handle, openMode is LibcFileOpenMode.ReadOnly or LibcFileOpenMode.ReadWrite, openMode is LibcFileOpenMode.WriteOnly or LibcFileOpenMode.ReadWrite);
    }

    /// <inheritdoc/>
    public override void Flush()
    {
        ThrowIfDisposed();
        ThrowIfFailed(Native.Sync(handle));
        GC.KeepAlive(this);
    }

    /// <inheritdoc/>
    public override int Read(byte[] buffer, int offset, int count)
    {
        ThrowIfDisposed();
        if (offset < 0 || count < 0 || count > buffer.Length - offset)
            throw new ArgumentOutOfRangeException(nameof(offset));

        var gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            var r = Native.Read(handle, Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset), count);
            ThrowIfFailed(r);
            GC.KeepAlive(this);
            return r;
        }
        finally
        {
            gcHandle.Free();
        }
    }

    /// <inheritdoc/>
    public override long Seek(long offset, SeekOrigin origin)
    {
        ThrowIfDisposed();
        var result = Native.Seek(handle, offset, (int)origin);
        ThrowIfFailed(result);
        GC.KeepAlive(this);
        return result;
    }

    /// <inheritdoc/>
    public override void SetLength(long value)
    {
        ThrowIfDisposed();
        if (value < 0)
            throw new ArgumentOutOfRangeException(nameof(value));
        if (!writable)
            throw new InvalidOperationException();

        var pos = Position;
        if (pos != value)
            _ = Seek(value, SeekOrigin.Begin);
        var success = false;
        try
        {
            ThrowIfFailed(Native.Truncate(handle, value));
            success = true;
        }
        finally
        {
            if (pos != value)
            {
                if (!success || pos < value)
                    _ = Seek(pos, SeekOrigin.Begin);
                else
                    _ = Seek(0, SeekOrigin.End);
            }

            GC.KeepAlive(this);
        }
    }

    /// <inheritdoc/>
    public override void Write(byte[] buffer, int offset, int count)
    {
        int n;
        ThrowIfDisposed();
        if (offset < 0 || count < 0 || count > buffer.Length - offset)
            throw new ArgumentOutOfRangeException(nameof(offset));
        if (!writable)
            throw new InvalidOperationException();

        var gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            for (n = 0; n < count;)
            {
                var result = Native.Write(handle, Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset + n), count - n);
                ThrowIfFailed(result);
                n += result;
                GC.KeepAlive(this);
            }
        }
        finally
        {
            gcHandle.Free();
        }
    }

    /// <summary>
    /// Issues a file control command to a device using an <see cref="int"/> argument.
    /// </summary>
    /// <param name="request">The request to issue to the handle.</param>
    /// <param name="data">The value of the integer argument passed along as the <c>data</c> pointer.</param>
    /// <returns>0 if successful; otherwise, the return value is -1 and <see langword="errno"/> is set appropriately.</returns>
    /// <remarks>
    /// For more information, see http://man7.org/linux/man-pages/man2/ioctl.2.html.
    /// </remarks>
    public int Ioctl(int request, int data)
    {
        var dataPointer = IntPtr.Size == 8
            ? new IntPtr((uint)data)
            : new IntPtr(data);
        return Ioctl(request, dataPointer);
    }

    /// <summary>
    /// Issues a file control command to a device.
    /// </summary>
    /// <param name="request">The request to issue to the handle.</param>
    /// <param name="data">Pointer to the memory that contains the arguments.</param>
    /// <returns>
    /// 0 if successful; otherwise, the return value is -1 and <see langword="errno"/> is set appropriately.
    /// </returns>
    /// <remarks>
    /// For more information, see http://man7.org/linux/man-pages/man2/ioctl.2.html.
    /// </remarks>
    public int Ioctl(int request, nint data)
    {
        ThrowIfDisposed();
        var result = Native.Ioctl(handle, request, data);
        GC.KeepAlive(this);
        return result;
    }

    private static void ThrowIfFailed(long value)
    {
        if (value == -1)
            throw new Win32Exception();
    }

    private void ThrowIfDisposed()
    {
        if (disposed)
            throw new ObjectDisposedException(GetType().Name);
    }

    private static partial class Native
    {
        private static volatile bool useLargeFileVariant;

        [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "open")]
        private static extern int NativeOpen([MarshalAs(UnmanagedType.LPStr)] string pathname, int flags);

        [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "open64")]
        private static extern int NativeOpen64([MarshalAs(UnmanagedType.LPStr)] string pathname, int flags);

        [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lseek")]
        private static extern long NativeSeek(int fd, long offset, int whence);

        [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lseek64")]
        private static extern long NativeSeek64(int fd, long offset, int whence);

        [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ftruncate")]
        private static extern int NativeTruncate(int fd, long length);

        [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ftruncate64")]
        private static extern int NativeTruncate64(int fd, long length);

        [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "close")]
        public static extern int Close(int fd);

        [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ioctl")]
        public static extern int Ioctl(int fd, int request, nint data);

        [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "read")]
        public static extern int Read(int fd, nint buf, int count);

        [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "write")]
        public static extern int Write(int fd, nint buf, int count);

        [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "fsync")]
        public static extern int Sync(int fd);
    }
}
