namespace Lorvirix.IO;

using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Represents a UNIX libc stream built on top of POSIX routines.
/// </summary>
internal partial class LibcFileStream : Stream
{
    private readonly int fileDescriptor;

    private readonly bool canRead;
    private readonly bool canWrite;

    private bool disposed = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="LibcFileStream"/> class.
    /// </summary>
    /// <param name="fileDescriptor">The file descriptor.</param>
    /// <param name="canRead">Whether we can read.</param>
    /// <param name="canWrite">Whether we can write.</param>
    private LibcFileStream(
        int fileDescriptor,
        bool canRead,
        bool canWrite)
    {
        this.fileDescriptor = fileDescriptor;
        this.canRead = canRead;
        this.canWrite = canWrite;
    }

    /// <inheritdoc/>
    public override bool CanRead
    {
        get { return this.canRead; }
    }

    /// <inheritdoc/>
    public override bool CanWrite
    {
        get { return this.canWrite; }
    }

    /// <inheritdoc/>
    public override bool CanSeek
    {
        get
        {
            this.ThrowIfDisposed();

            try
            {
                this.Seek(0, SeekOrigin.Current);

                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }
    }

    /// <inheritdoc/>
    public override long Length
    {
        get
        {
            this.ThrowIfDisposed();

            var position = this.Position;
            var length = this.Seek(0, SeekOrigin.End);

            this.Position = position;

            return length;
        }
    }

    /// <inheritdoc/>
    public override long Position
    {
        get
        {
            return this.Seek(0, SeekOrigin.Current);
        }

        set
        {
            this.Seek(value, SeekOrigin.Begin);
        }
    }

    /// <summary>
    /// Opens a file for reading and/or writing.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <param name="mode">The open behavior.</param>
    /// <returns>The file stream instance.</returns>
    public static LibcFileStream Open(
        string path,
        LibcFileOpenMode mode)
    {
        var descriptor = NativeMethods.OpenFile(path, (int)mode);

        LibcFileStream.ThrowIfError(descriptor);

        var canRead = mode == LibcFileOpenMode.ReadOnly || mode == LibcFileOpenMode.ReadWrite;
        var canWrite = mode == LibcFileOpenMode.WriteOnly || mode == LibcFileOpenMode.ReadWrite;

        return new LibcFileStream(descriptor, canRead, canWrite);
    }

    /// <inheritdoc/>
    public override void Flush()
    {
        this.ThrowIfDisposed();

        var descriptor = this.fileDescriptor;
        var result = LibcFileStream.NativeMethods.Fsync(descriptor);

        LibcFileStream.ThrowIfError(result);

        GC.KeepAlive(this);
    }

    /// <inheritdoc/>
    public override int Read(
        byte[] buffer,
        int offset,
        int count)
    {
        this.ThrowIfDisposed();

        if (offset < 0 || count < 0 || count > buffer.Length - offset)
        {
            throw new ArgumentOutOfRangeException(e.cs(-794046046));
        }

        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

        try
        {
            var descriptor = this.fileDescriptor;

            var result = LibcFileStream.NativeMethods.Read(
                descriptor,
                Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset),
                count);

            LibcFileStream.ThrowIfError(result);

            GC.KeepAlive(this);

            return result;
        }
        finally
        {
            handle.Free();
        }
    }

    /// <inheritdoc/>
    public override long Seek(
        long offset,
        SeekOrigin origin)
    {
        this.ThrowIfDisposed();

        var descriptor = this.fileDescriptor;
        var result = LibcFileStream.NativeMethods.Seek(descriptor, offset, (int)origin);

        LibcFileStream.ThrowIfError(result);

        GC.KeepAlive(this);

        return result;
    }

    /// <inheritdoc/>
    public override void SetLength(
        long value)
    {
        this.ThrowIfDisposed();

        if (value < 0)
        {
            throw new ArgumentOutOfRangeException(e.cs(-794046033));
        }

        if (!this.canWrite)
        {
            throw new InvalidOperationException();
        }

        var position = this.Position;

        if (position != value)
        {
            this.Seek(value, SeekOrigin.Begin);
        }

        var truncated = false;

        try
        {
            var descriptor = this.fileDescriptor;

            var result = LibcFileStream.NativeMethods.Truncate(descriptor, value);

            LibcFileStream.ThrowIfError(result);

            truncated = true;
        }
        finally
        {
            if (position != value)
            {
                if (!truncated || position < value)
                {
                    this.Seek(position, SeekOrigin.Begin);
                }
                else
                {
                    this.Seek(0, SeekOrigin.End);
                }
            }

            GC.KeepAlive(this);
        }
    }

    /// <inheritdoc/>
    public override void Write(
        byte[] buffer,
        int offset,
        int count)
    {
        this.ThrowIfDisposed();

        if (offset < 0 || count < 0 || count > buffer.Length - offset)
        {
            throw new ArgumentOutOfRangeException(e.cs(-794046028));
        }

        if (!this.canWrite)
        {
            throw new InvalidOperationException();
        }

        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

        try
        {
            for (var total = 0; total < count;)
            {
                var descriptor = this.fileDescriptor;

                var written = LibcFileStream.NativeMethods.Write(
                    descriptor,
                    Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset + total),
                    count - total);

                LibcFileStream.ThrowIfError(written);

                total += written;

                GC.KeepAlive(this);
            }
        }
        finally
        {
            handle.Free();
        }
    }

    /// <summary>
    /// Sends I/O control commands to the device.
    /// </summary>
    /// <param name="request">The request to make.</param>
    /// <param name="parameter">The parameter passed.</param>
    /// <returns>The zero if not error.</returns>
    public int Ioctl(int request, int parameter)
    {
        nint argument;
        if (IntPtr.Size == 8)
        {
            argument = new nint((uint)parameter);
        }
        else
        {
            argument = new nint(parameter);
        }

        return this.Ioctl(request, argument);
    }

    /// <summary>
    /// Sends I/O control commands to the device.
    /// </summary>
    /// <param name="request">The request to make.</param>
    /// <param name="parameter">The parameter passed.</param>
    /// <returns>The zero if not error.</returns>
    public int Ioctl(int request, nint parameter)
    {
        this.ThrowIfDisposed();

        var descriptor = this.fileDescriptor;
        var result = LibcFileStream.NativeMethods.Ioctl(descriptor, request, parameter);

        GC.KeepAlive(this);

        return result;
    }

    private static void ThrowIfError(long result)
    {
        if (result == -1)
        {
            throw new Win32Exception();
        }
    }

    private void ThrowIfDisposed()
    {
        if (this.disposed)
        {
            throw new ObjectDisposedException(e.cs(-794046066));
        }
    }

    /// <summary>
    /// Holds P/Invoke declarations for the C standard libraries.
    /// </summary>
    private static partial class NativeMethods
    {
        private static volatile bool useLargeFileApi;

        #region Libc P/Invokes

        /// <summary>
        /// Closes a file descriptor so that it no longer refers to any file
        /// and may be reused
        /// </summary>
        /// <param name="fd">The file descriptor.</param>
        /// <returns>Returns zero on success; otherwise, -1</returns>
        [DllImport("libc", EntryPoint = "close", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Close(int fd);

        /// <summary>
        /// This performs the function of device-specific input/output
        /// operations.
        /// </summary>
        /// <param name="fd">The file descriptor.</param>
        /// <param name="request">The requested operation.</param>
        /// <param name="argument">The optional parameter.</param>
        /// <returns>Returns non-negative value on success; otherwise, -1</returns>
        [DllImport("libc", EntryPoint = "ioctl", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Ioctl(int fd, int request, nint argument);

        /// <summary>
        /// Reads from a file descriptor.
        /// </summary>
        /// <param name="fd">The file descriptor.</param>
        /// <param name="buffer">The receiving data.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>Returns number of bytes on success; otherwise -1</returns>
        [DllImport("libc", EntryPoint = "read", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Read(int fd, nint buffer, int count);

        /// <summary>
        /// Writes to a file descriptor.
        /// </summary>
        /// <param name="fd">The file descriptor.</param>
        /// <param name="buffer">The containing data to write.</param>
        /// <param name="count">The number of bytes to write.</param>
        /// <returns>Returns number of bytes on success; otherwise -1</returns>
        [DllImport("libc", EntryPoint = "write", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Write(int fd, nint buffer, int count);

        /// <summary>
        /// Synchronizes changes to a file.
        /// </summary>
        /// <param name="fd">The file descriptor.</param>
        /// <returns>Returns zero on success; otherwise, -1</returns>
        [DllImport("libc", EntryPoint = "fsync", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Fsync(int fd);

        /// <summary>
        /// Opens a file.
        /// </summary>
        /// <param name="path">The filename.</param>
        /// <param name="flags">The open flags.</param>
        /// <returns>Returns the file descriptor on success; otherwise, -1</returns>
        [DllImport("libc", EntryPoint = "open", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int Open(string path, int flags);

        /// <summary>
        /// Opens a file.
        /// </summary>
        /// <param name="path">The filename.</param>
        /// <param name="flags">The open flags.</param>
        /// <returns>Returns the file descriptor on success; otherwise, -1</returns>
        [DllImport(
            "libc",
            EntryPoint = "open64",
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl)]
        private static extern int Open64(string path, int flags);

        /// <summary>
        /// Sets the file descriptor&rsquo;s current position.
        /// </summary>
        /// <param name="fd">The file descriptor.</param>
        /// <param name="offset">The offset of the new position.</param>
        /// <param name="whence">The relative source of the offset.</param>
        /// <returns>Returns new offset on success; otherwise, -1</returns>
        [DllImport("libc", EntryPoint = "lseek", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern long Lseek(int fd, long offset, int whence);

        /// <summary>
        /// Sets the file descriptor&rsquo;s current position.
        /// </summary>
        /// <param name="fd">The file descriptor.</param>
        /// <param name="offset">The offset of the new position.</param>
        /// <param name="whence">The relative source of the offset.</param>
        /// <returns>Returns new offset on success; otherwise, -1</returns>
        [DllImport(
            "libc",
            EntryPoint = "lseek64",
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl)]
        private static extern long Lseek64(int fd, long offset, int whence);

        /// <summary>
        /// Truncates the file to a specified length.
        /// </summary>
        /// <param name="fd">The file descriptor.</param>
        /// <param name="length">The target length.</param>
        /// <returns>Returns zero on success; otherwise, -1</returns>
        [DllImport(
            "libc",
            EntryPoint = "ftruncate",
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl)]
        private static extern int Ftruncate(int fd, long length);

        /// <summary>
        /// Truncates the file to a specified length.
        /// </summary>
        /// <param name="fd">The file descriptor.</param>
        /// <param name="length">The target length.</param>
        /// <returns>Returns zero on success; otherwise, -1</returns>
        [DllImport(
            "libc",
            EntryPoint = "ftruncate64",
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl)]
        private static extern int Ftruncate64(int fd, long length);

        #endregion
    }
}
