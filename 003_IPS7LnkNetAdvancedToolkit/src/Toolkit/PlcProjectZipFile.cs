using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using IPS7Lnk.Advanced.ProjectModel.Storage;

namespace IPS7Lnk.Advanced.Toolkit
{
	// A project archive (.s7zip, a zip file): a directory whose items are the files of the archive (read into memory).
	internal sealed class PlcProjectZipFile : PlcProjectStorage
	{
		private readonly List<PlcProjectStorage> items;

		public PlcProjectZipFile(Stream stream)
			: this(new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true))
		{
		}

		public PlcProjectZipFile(ZipArchive archive)
			: base(PlcProjectStorageType.Directory)
		{
			items = archive.Entries
				.Where(entry => entry.Name.Length != 0)
				.Select(entry => (PlcProjectStorage)new ZipEntryFile(entry, this))
				.ToList();
		}

		public override bool Exists => true;

		public override string Name => string.Empty;

		public override IEnumerable<PlcProjectStorage> Items() => items;

		private sealed class ZipEntryFile : PlcProjectStorage
		{
			private readonly byte[] data;

			private readonly string name;

			private readonly PlcProjectStorage parent;

			public ZipEntryFile(ZipArchiveEntry entry, PlcProjectStorage parent)
				: base(PlcProjectStorageType.File)
			{
				using MemoryStream memory = new MemoryStream();
				using (Stream stream = entry.Open())
				{
					stream.CopyTo(memory);
				}
				data = memory.ToArray();
				name = entry.Name;
				this.parent = parent;
			}

			public override bool Exists => true;

			public override string Name => name;

			public override PlcProjectStorage Parent => parent;

			public override bool TryOpen(PlcProjectStorageMode mode, out Stream stream)
			{
				stream = mode == PlcProjectStorageMode.Read ? new MemoryStream(data, writable: false) : null;
				return stream != null;
			}
		}
	}
}
