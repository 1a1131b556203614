/*
 * Serves a project file from a byte array held in memory instead of from disk, with its name and
 * extension taken from the format's type. It always reports that it exists, and reading goes
 * through TryOpen, which exposes the array as a stream.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using JetBrains.Annotations;

namespace IPS7Lnk.Advanced.ProjectModel.Storage
{
	public class PlcProjectFileData : PlcProjectStorage, IPlcProjectFileStorage
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly byte[] data;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly PlcProjectFileFormat format;

		public PlcProjectFileData([NotNull] byte[] data, [NotNull] PlcProjectFileFormat format)
			: base(PlcProjectStorageType.File)
		{
			data.EnsureNotNull(nameof(data));
			format.EnsureNotNull(nameof(format));

			this.data = data;
			this.format = format;
		}

		public override bool Exists => true;

		public override string Extension => this.Format.Type.Extension;

		public PlcProjectFileFormat Format => this.format;

		public override string Name => this.Format.Type.Name;

		public override bool TryOpen(PlcProjectStorageMode mode, out Stream stream)
		{
			// The mode is not consulted; every call wraps the same array in a new MemoryStream
			// positioned at zero, so repeated reads start from the beginning.
			stream = new MemoryStream(this.data);
			return true;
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
	}
}
