using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using IPS7Lnk.Advanced.ProjectModel.Storage;

namespace IPS7Lnk.Advanced.Toolkit
{
	// A project archive (.s7zip, a zip file): a directory whose items are the files and folders of the archive (read into
	// memory; a STEP 7 project keeps its tables in folders).
	internal sealed class PlcProjectZipFile : PlcProjectStorage
	{
		private readonly List<PlcProjectStorage> items;

		private readonly string name;

		private readonly PlcProjectStorage parent;

		public PlcProjectZipFile(Stream stream)
			: this(new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true))
		{
		}

		public PlcProjectZipFile(ZipArchive archive)
			: this(archive.Entries.Where(entry => entry.Name.Length != 0).Select(entry => (entry.FullName.Replace('\\', '/').Split('/'), entry)), string.Empty, null)
		{
		}

		// a folder of the archive: its entries by the parts of their paths below it
		private PlcProjectZipFile(IEnumerable<(string[] Path, ZipArchiveEntry Entry)> entries, string name, PlcProjectStorage parent)
			: base(PlcProjectStorageType.Directory)
		{
			this.name = name;
			this.parent = parent;
			items = new List<PlcProjectStorage>();
			foreach (var folder in entries.GroupBy(item => item.Path.Length == 1 ? null : item.Path[0]))
			{
				if (folder.Key == null)
				{
					items.AddRange(folder.Select(item => (PlcProjectStorage)new ZipEntryFile(item.Entry, this)));
				}
				else
				{
					items.Add(new PlcProjectZipFile(folder.Select(item => (item.Path.Skip(1).ToArray(), item.Entry)), folder.Key, this));
				}
			}
		}

		public override bool Exists => true;

		public override string Name => name;

		public override PlcProjectStorage Parent => parent;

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
