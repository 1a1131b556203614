using System.Runtime.InteropServices;

namespace Lorvirix.IO;

/// <summary>
/// Denotes libc file opening behavior (the access mode flags of <c>open</c>).
/// </summary>
public enum LibcFileOpenMode
{
    /// <summary>
    /// Open for reading only (<c>O_RDONLY</c>).
    /// </summary>
    ReadOnly = 0,

    /// <summary>
    /// Open for writing only (<c>O_WRONLY</c>).
    /// </summary>
    WriteOnly = 1,

    /// <summary>
    /// Open for reading and writing (<c>O_RDWR</c>).
    /// </summary>
    ReadWrite = 2,
}

public partial class LibcFileStream
{
    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        if (!disposed)
        {
            disposed = true;
            _ = Native.Close(handle);
        }

        base.Dispose(disposing);
    }

    private static partial class Native
    {
        // A 32-bit libc has a 32-bit off_t: its large file (...64) functions take the 64-bit offsets passed here.
        static Native() => useLargeFileVariant = IntPtr.Size == 4;

        public static int Open(string pathname, int flags) =>
            useLargeFileVariant ? NativeOpen64(pathname, flags) : NativeOpen(pathname, flags);

        public static long Seek(int fd, long offset, int whence) =>
            useLargeFileVariant ? NativeSeek64(fd, offset, whence) : NativeSeek(fd, offset, whence);

        public static int Truncate(int fd, long length) =>
            useLargeFileVariant ? NativeTruncate64(fd, length) : NativeTruncate(fd, length);
    }
}
