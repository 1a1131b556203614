using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Codabix.Host.Utils
{
    /// <summary>
    /// Provides methods related to Libc identity management.
    /// </summary>
    public static class LibcIdentityManagement
    {
        /// <summary>
        /// The real user ID.
        /// </summary>
        public static int UserID
        {
            get
            {
                // Identity calls exist only in libc on Unix-like systems, so Windows gets a clear
                // PlatformNotSupportedException instead of a failure to load libc.
                if (OperatingSystem.IsWindows())
                {
                    throw new PlatformNotSupportedException();
                }

                // The getters cannot fail, so their results are returned without passing through
                // ThrowOnError.
                return LibcNative.GetUserID();
            }
            set
            {
                if (OperatingSystem.IsWindows())
                {
                    throw new PlatformNotSupportedException();
                }

                // Once a process leaves a privileged user ID it usually cannot change its group
                // IDs any more, so set groups before user IDs. The discarded result is 0 on
                // success; -1 throws.
                _ = ThrowOnError(LibcNative.SetUserID(value));
            }
        }

        /// <summary>
        /// The effective user ID.
        /// </summary>
        public static int EffectiveUserID
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    throw new PlatformNotSupportedException();
                }

                return LibcNative.GetEffectiveUserID();
            }
            set
            {
                if (OperatingSystem.IsWindows())
                {
                    throw new PlatformNotSupportedException();
                }

                _ = ThrowOnError(LibcNative.SetEffectiveUserID(value));
            }
        }

        /// <summary>
        /// The real group ID.
        /// </summary>
        public static int GroupID
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    throw new PlatformNotSupportedException();
                }

                return LibcNative.GetGroupID();
            }
            set
            {
                if (OperatingSystem.IsWindows())
                {
                    throw new PlatformNotSupportedException();
                }

                _ = ThrowOnError(LibcNative.SetGroupID(value));
            }
        }

        /// <summary>
        /// The effective group ID.
        /// </summary>
        public static int EffectiveGroupID
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    throw new PlatformNotSupportedException();
                }

                return LibcNative.GetEffectiveGroupID();
            }
            set
            {
                if (OperatingSystem.IsWindows())
                {
                    throw new PlatformNotSupportedException();
                }

                _ = ThrowOnError(LibcNative.SetEffectiveGroupID(value));
            }
        }

        /// <summary>
        /// Gets a memory instance containing all supplementary group identifiers of the calling process.
        /// </summary>
        /// <returns>The memory instance.</returns>
        public static Memory<int> GetSupplementaryGroupIDs()
        {
            if (OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            // A size of 0 makes getgroups return only the number of supplementary groups without
            // writing to the list, so an empty span gives the array size, for example 3.
            int requiredCount = GetGroupIDs(Span<int>.Empty);
            if (requiredCount == 0)
            {
                return Memory<int>.Empty;
            }

            int[] array = new int[requiredCount];
            // The group set can change between the two calls. If it grew past the array size,
            // getgroups fails and ThrowOnError throws; if it shrank, fewer entries are written.
            int count = GetGroupIDs(array);
            // Slicing to the returned count keeps unwritten zeros out of the result, for example
            // [0..2] of a 3-element array when only 2 groups remain.
            return array.AsMemory()[0..count];
        }

        /// <summary>
        /// Sets the provided group identifiers as supplementary group identifiers of the calling process.
        /// </summary>
        /// <param name="groupIDs">The group IDs.</param>
        public static unsafe void SetSupplementaryGroupIDs(Span<int> groupIDs)
        {
            if (OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            // An empty span pins to a null pointer, which is acceptable because a size of 0 means
            // nothing is read; setgroups with size 0 clears all supplementary groups.
            fixed (int* pGroupIDs = &groupIDs.GetPinnableReference())
            {
                _ = ThrowOnError(LibcNative.SetGroups(groupIDs.Length, (nint)pGroupIDs));
            }
        }

        // https://man7.org/linux/man-pages/man3/errno.3.html
        private static int ThrowOnError(int result)
        {
            // -1 is the error value for the setters and for getgroups; any other value, including
            // a group count, is passed through.
            if (result == -1)
            {
                // The parameterless Win32Exception reads the errno saved by SetLastError = true,
                // so no other P/Invoke call may run between the failing call and this throw.
                throw new Win32Exception();
            }
            return result;
        }

        /// <summary>
        /// Returns the number of group IDs written, or the total count when the span is empty;
        /// throws when the span is non-empty but too small.
        /// </summary>
        private static unsafe int GetGroupIDs(Span<int> groupIDs)
        {
            // The span is pinned so the garbage collector cannot move it while libc writes through
            // the raw pointer.
            fixed (int* pGroupIDs = &groupIDs.GetPinnableReference())
            {
                return ThrowOnError(LibcNative.GetGroups(groupIDs.Length, (nint)pGroupIDs));
            }
        }

        /// <summary>
        /// This class contains methods from
        /// <c>POSIX libc</c>
        /// related to identity management.
        /// </summary>
        private sealed class LibcNative
        {
            /// <summary>
            /// Returns the real user ID of the calling process.
            /// This function is always successful and no return value is reserved to indicate an error.
            /// </summary>
            /// <seealso href="https://man7.org/linux/man-pages/man2/geteuid.2.html">geteuid(2) &#8212; Linux manual page</seealso>
            [DllImport("libc", EntryPoint = "getuid", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
            public static extern int GetUserID();

            /// <summary>
            /// Returns the effective user ID of the calling process.
            /// This function is always successful and no return value is reserved to indicate an error.
            /// </summary>
            /// <seealso href="https://man7.org/linux/man-pages/man2/geteuid.2.html">geteuid(2) &#8212; Linux manual page</seealso>
            [DllImport("libc", EntryPoint = "geteuid", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
            public static extern int GetEffectiveUserID();

            /// <summary>
            /// Returns the real group ID of the calling process.
            /// This function is always successful and no return value is reserved to indicate an error.
            /// </summary>
            [DllImport("libc", EntryPoint = "getgid", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
            public static extern int GetGroupID();

            /// <summary>
            /// Returns the effective group ID of the calling process.
            /// This function is always successful and no return value is reserved to indicate an error.
            /// </summary>
            [DllImport("libc", EntryPoint = "getegid", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
            public static extern int GetEffectiveGroupID();

            /// <summary>
            /// Returns the supplementary group IDs of the calling process in list.
            /// </summary>
            [DllImport("libc", EntryPoint = "getgroups", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
            public static extern int GetGroups(int size, nint list);

            /// <summary>
            /// Sets the real user ID of the calling process.
            /// On success, zero is returned. On error, -1 is returned, and errno is set to indicate the error.
            /// </summary>
            [DllImport("libc", EntryPoint = "setuid", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
            public static extern int SetUserID(int userID);

            /// <summary>
            /// Sets the effective user ID of the calling process.
            /// On success, zero is returned. On error, -1 is returned, and errno is set to indicate the error.
            /// </summary>
            [DllImport("libc", EntryPoint = "seteuid", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
            public static extern int SetEffectiveUserID(int userID);

            /// <summary>
            /// Sets the real group ID of the calling process.
            /// On success, zero is returned. On error, -1 is returned, and errno is set to indicate the error.
            /// </summary>
            [DllImport("libc", EntryPoint = "setgid", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
            public static extern int SetGroupID(int groupID);

            /// <summary>
            /// Sets the effective group ID of the calling process.
            /// On success, zero is returned. On error, -1 is returned, and errno is set to indicate the error.
            /// </summary>
            [DllImport("libc", EntryPoint = "setegid", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
            public static extern int SetEffectiveGroupID(int groupID);

            /// <summary>
            /// Sets the supplementary group IDs of the calling process in list.
            /// On success, it returns 0. On error, -1 is returned, and errno is set to indicate the error.
            /// </summary>
            [DllImport("libc", EntryPoint = "setgroups", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
            public static extern int SetGroups(int size, nint list);
        }
    }
}
