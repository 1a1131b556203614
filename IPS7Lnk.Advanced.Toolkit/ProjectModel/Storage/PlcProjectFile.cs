/*
 * Represents a project storage entry backed by a single file on disk, optionally tagged with a
 * format whose encoding is used when reading text or binary data. TryRead opens the file through
 * TryOpen in read mode and wraps the stream in a reader. It falls back to Encoding.Default when no
 * format was given. NormalizeAccess hands back a disposable scope that resets the file's
 * attributes to Normal while it is held.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using JetBrains.Annotations;

namespace IPS7Lnk.Advanced.ProjectModel.Storage
{
	public partial class PlcProjectFile : PlcProjectStorage, IPlcProjectFileStorage
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly FileInfo info;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private PlcProjectStorage parent;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly PlcProjectFileFormat format;

		public PlcProjectFile([NotNull] string path) : base(PlcProjectStorageType.File)
		{
			path.EnsureNotNullOrEmpty(nameof(path));

			info = new FileInfo(path);
		}

		public PlcProjectFile([NotNull] string path, [NotNull] PlcProjectFileFormat format) : this(path)
		{
			format.EnsureNotNull(nameof(format));

			this.format = format;
		}

		internal PlcProjectFile([NotNull] FileInfo info) : base(PlcProjectStorageType.File)
		{
			this.info = info;
		}

		internal PlcProjectFile([NotNull] FileInfo info, [CanBeNull] PlcProjectStorage parent)
			: this(info)
		{
			this.parent = parent;
		}

		public override bool Exists => info.Exists;

		public override string Extension => info.Extension;

		public PlcProjectFileFormat Format => this.format;

		public override string Name => info.Name;

		public override PlcProjectStorage Parent
		{
			get
			{
				if (parent == null)
				{
					parent = new PlcProjectDirectory(info.Directory);
				}

				return parent;
			}
		}

		public override void Create()
		{
			info.Refresh();
			if (!info.Exists)
			{
				// FileInfo.Create returns an open FileStream; closing it at once releases the
				// handle so the empty file can be opened later.
				info.Create().Close();
			}

			info.Refresh();
		}

		public override IDisposable NormalizeAccess()
		{
			return new FileAttributeScope(info.FullName);
		}

		public override bool TryOpen(PlcProjectStorageMode mode, out Stream stream)
		{
			stream = null;
			// A missing file yields false and a null stream without opening anything; the caller
			// owns and disposes any stream returned.
			if (!info.Exists)
			{
				return false;
			}

			// Read mode lets other handles keep reading and writing; any other mode opens
			// read-write, creating the file if needed, and lets others only read.
			stream = mode == PlcProjectStorageMode.Read
				? info.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
				: info.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

			return (stream != null);
		}

		public override bool TryRead(out StreamReader reader)
		{
			reader = null;
			if (TryOpen(PlcProjectStorageMode.Read, out Stream stream))
			{
				reader = new StreamReader(stream, Format?.Encoding ?? Encoding.Default);
			}

			return (reader != null);
		}

		public override bool TryRead(out BinaryReader reader)
		{
			reader = null;
			if (TryOpen(PlcProjectStorageMode.Read, out Stream stream))
			{
				reader = new BinaryReader(stream, Format?.Encoding ?? Encoding.Default);
			}

			return (reader != null);
		}

		private sealed partial class FileAttributeScope : IDisposable
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly FileAttributes? attributes;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly string path;

			public FileAttributeScope([NotNull] string path)
			{
				this.path = path;

				// For a missing file, attributes stays null and nothing changes; otherwise the
				// current attributes are recorded before being reset to Normal, which clears flags
				// such as ReadOnly.
				if (File.Exists(path))
				{
					this.attributes = File.GetAttributes(path);
					File.SetAttributes(this.path, FileAttributes.Normal);
				}
			}

			public void Dispose()
			{
				GC.SuppressFinalize(this);
				Dispose(true);
			}
		}
	}
}
