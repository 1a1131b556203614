namespace Lorvirix.IO;

internal partial class LibcFileStream
{
    private static partial class NativeMethods
    {
        public static int OpenFile(string path, int flags) => useLargeFileApi ? Open64(path, flags) : Open(path, flags);

        public static long Seek(int fd, long offset, int whence) => useLargeFileApi ? Lseek64(fd, offset, whence) : Lseek(fd, offset, whence);

        public static int Truncate(int fd, long length) => useLargeFileApi ? Ftruncate64(fd, length) : Ftruncate(fd, length);
    }
}
