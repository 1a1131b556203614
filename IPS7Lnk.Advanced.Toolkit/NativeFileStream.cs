/*
 * Exposes a native file descriptor as a Stream. Reads, writes, seeks, flushes, truncation and
 * closing all go to native calls through the nested NativeMethods bindings. Position and Length
 * are derived from seeks, so each size query moves the native offset and then puts it back. Each
 * native call is followed by GC.KeepAlive(this), which keeps the finalizer from closing the
 * descriptor while a call is still using it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

internal sealed partial class NativeFileStream : Stream
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly int handle;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly bool canRead;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly bool canWrite;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool disposed;

	public override bool CanRead
	{
		get
		{
			return canRead;
		}
	}

	public override bool CanWrite
	{
		get
		{
			return canWrite;
		}
	}

	/// <summary>
	/// Seekability is probed with a zero-length seek from the current position; a Win32Exception
	/// from that attempt makes this report false.
	/// </summary>
	public override bool CanSeek
	{
		get
		{
			cok();
			try
			{
				Seek(0L, SeekOrigin.Current);
				return true;
			}
			catch (Win32Exception)
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Records the current position, seeks to the end to learn the size, then restores the position
	/// through the Position setter.
	/// </summary>
	public override long Length
	{
		get
		{
			cok();
			long position = Position;
			long result = Seek(0L, SeekOrigin.End);
			Position = position;
			return result;
		}
	}

	public override long Position
	{
		get
		{
			return Seek(0L, SeekOrigin.Current);
		}
		set
		{
			Seek(value, SeekOrigin.Begin);
		}
	}

	private NativeFileStream(int handle, bool canRead, bool canWrite)
	{
		this.handle = handle;
		this.canRead = canRead;
		this.canWrite = canWrite;
	}

	~NativeFileStream()
	{
		Dispose(disposing: false);
	}

	public override void Flush()
	{
		cok();
		coj(NativeMethods.FSync(handle));
		GC.KeepAlive(this);
	}

	public override int Read(byte[] data, int offset, int count)
	{
		cok();
		// The test is written as count > data.Length - offset so the check itself cannot overflow,
		// as offset + count could.
		if (offset < 0 || count < 0 || count > data.Length - offset)
		{
			throw new ArgumentOutOfRangeException(ResourceStrings.caa(-1055695656));
		}
		// The array is pinned so the native call gets a fixed address for the whole read; the
		// handle is freed in finally.
		GCHandle gCHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
		try
		{
			int num = NativeMethods.Read2(handle, Marshal.UnsafeAddrOfPinnedArrayElement(data, offset), count);
			coj(num);
			GC.KeepAlive(this);
			return num;
		}
		finally
		{
			gCHandle.Free();
		}
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		cok();
		// The origin is passed as its integer value: Begin 0, Current 1, End 2.
		long num = NativeMethods.con(handle, offset, (int)origin);
		coj(num);
		GC.KeepAlive(this);
		return num;
	}

	public override void SetLength(long value)
	{
		cok();
		if (value < 0)
		{
			throw new ArgumentOutOfRangeException(ResourceStrings.caa(-1055696081));
		}
		if (!canWrite)
		{
			throw new InvalidOperationException();
		}
		// The stream moves to the target length, and the finally block decides where to leave the
		// position. On failure, or when the file grew past the old position, it returns to the old
		// position. When a successful cut leaves the old position beyond the new end, it moves to
		// the end instead. For example, position 500 with SetLength(200) ends at offset 200, while
		// position 100 with SetLength(300) stays at 100.
		long position = Position;
		if (position != value)
		{
			Seek(value, SeekOrigin.Begin);
		}
		bool flag = false;
		try
		{
			coj(NativeMethods.coo(handle, value));
			flag = true;
		}
		finally
		{
			if (position != value)
			{
				if (!flag || position < value)
				{
					Seek(position, SeekOrigin.Begin);
				}
				else
				{
					Seek(0L, SeekOrigin.End);
				}
			}
			GC.KeepAlive(this);
		}
	}

	public override void Write(byte[] data, int offset, int count)
	{
		cok();
		if (offset < 0 || count < 0 || count > data.Length - offset)
		{
			throw new ArgumentOutOfRangeException(ResourceStrings.caa(-1055696094));
		}
		if (!canWrite)
		{
			throw new InvalidOperationException();
		}
		GCHandle gCHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
		try
		{
			int presentCount = 0;
			// A native write may accept fewer bytes than asked, so the loop resumes from offset
			// plus the bytes already done. With count 100 and a first write of 60, the second call
			// writes the remaining 40 starting at offset + 60.
			while (presentCount < count)
			{
				int num = NativeMethods.Write2(handle, Marshal.UnsafeAddrOfPinnedArrayElement(data, offset + presentCount), count - presentCount);
				coj(num);
				presentCount += num;
				GC.KeepAlive(this);
			}
		}
		finally
		{
			gCHandle.Free();
		}
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		// Closing happens once: disposed is set in finally, so even if the close throws, later
		// Dispose calls and the finalizer do not close the descriptor again.
		if (disposed)
		{
			return;
		}
		try
		{
			coj(NativeMethods.Close(handle));
		}
		finally
		{
			disposed = true;
		}
	}

	private static partial class NativeMethods
	{
		private static volatile bool useLargeFileApi;

		/// <summary>
		/// Each import is Cdecl with SetLastError, so the native error code is kept for
		/// Marshal.GetLastWin32Error after the call.
		/// </summary>
		[DllImport("libc", EntryPoint = "close", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern int Close(int fd);

		[DllImport("libc", EntryPoint = "ioctl", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern int Ioctl(int fd, int request, IntPtr argument);

		[DllImport("libc", EntryPoint = "read", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern int Read2(int fd, IntPtr buffer, int count);

		[DllImport("libc", EntryPoint = "write", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern int Write2(int fd, IntPtr buffer, int count);

		[DllImport("libc", EntryPoint = "fsync", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern int FSync(int fd);

		[DllImport("libc", EntryPoint = "open", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		private static extern int Open(string path, int flags);

		[DllImport("libc", EntryPoint = "open64", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		private static extern int Open64(string path, int flags);

		[DllImport("libc", EntryPoint = "lseek", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		private static extern long LSeek(int fd, long offset, int whence);

		[DllImport("libc", EntryPoint = "lseek64", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		private static extern long LSeek64(int fd, long offset, int whence);

		[DllImport("libc", EntryPoint = "ftruncate", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		private static extern int FTruncate(int fd, long length);

		[DllImport("libc", EntryPoint = "ftruncate64", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		private static extern int FTruncate64(int fd, long length);
	}
}
