/*
 * Represents a project storage location backed by a directory on disk, wrapping a DirectoryInfo.
 * The listing methods read the directory through DirectoryInfo, wrapping each FileInfo as a
 * PlcProjectFile and each DirectoryInfo as a PlcProjectDirectory. Direct children get this
 * instance as their parent. Entries from a recursive search get no parent and build one from the
 * file system the first time it is asked for. Every listing is an iterator, so the directory is
 * read only when enumeration starts.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using JetBrains.Annotations;

namespace IPS7Lnk.Advanced.ProjectModel.Storage
{
	public class PlcProjectDirectory : PlcProjectStorage
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly DirectoryInfo info;

		/// <summary>
		/// Holds the parent storage, either passed in by the constructor that creates children or
		/// filled in lazily by Parent.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private PlcProjectStorage parent;

		public PlcProjectDirectory([NotNull] string path) : base(PlcProjectStorageType.Directory)
		{
			path.EnsureNotNullOrEmpty(nameof(path));

			info = new DirectoryInfo(path);
		}

		internal PlcProjectDirectory([NotNull] DirectoryInfo info) : base(PlcProjectStorageType.Directory)
		{
			this.info = info;
		}

		internal PlcProjectDirectory([NotNull] DirectoryInfo info, [CanBeNull] PlcProjectStorage parent)
			: this(info)
		{
			this.parent = parent;
		}

		public override bool Exists => info.Exists;

		public override string Name => info.Name;

		public override PlcProjectStorage Parent
		{
			get
			{
				// When no parent was supplied, one is built once from info.Parent and cached for
				// later calls.
				if (parent == null)
				{
					parent = new PlcProjectDirectory(info.Parent);
				}

				return parent;
			}
		}

		public override void Create()
		{
			// DirectoryInfo caches its state, so it is refreshed first to see whether the
			// directory exists now; the second refresh makes Exists report the newly created
			// directory.
			info.Refresh();
			if (!info.Exists)
			{
				info.Create();
			}

			info.Refresh();
		}

		public override IEnumerable<PlcProjectStorage> Items()
		{
			foreach (var item in info.GetFileSystemInfos())
			{
				// Each entry is wrapped with this directory as its parent; entries that are
				// neither files nor directories are skipped.
				if (item is FileInfo file)
				{
					yield return new PlcProjectFile(file, this);
					continue;
				}

				if (item is DirectoryInfo directory)
				{
					yield return new PlcProjectDirectory(directory, this);
				}
			}
		}

		public override IEnumerable<PlcProjectStorage> Items(string pattern)
		{
			foreach (var item in info.GetFileSystemInfos(pattern))
			{
				if (item is FileInfo file)
				{
					yield return new PlcProjectFile(file, this);
					continue;
				}

				if (item is DirectoryInfo directory)
				{
					yield return new PlcProjectDirectory(directory, this);
				}
			}
		}

		public override IEnumerable<PlcProjectStorage> Items(string pattern, bool recursive)
		{
			// Non-recursive requests reuse Items(pattern), so the results keep their parent link.
			if (recursive == false)
			{
				foreach (var item in Items(pattern))
				{
					yield return item;
				}

				yield break;
			}

			// AllDirectories searches every subdirectory; results get no parent here since a match
			// may sit in any nested directory, and their Parent is later derived from the entry's
			// own path.
			foreach (var item in info.GetFileSystemInfos(pattern, SearchOption.AllDirectories))
			{
				if (item is FileInfo file)
				{
					yield return new PlcProjectFile(file);
					continue;
				}

				if (item is DirectoryInfo directory)
				{
					yield return new PlcProjectDirectory(directory);
				}
			}
		}

		public override IEnumerable<PlcProjectStorage> Items(PlcProjectStorageType type)
		{
			if (type == PlcProjectStorageType.File)
			{
				foreach (var item in info.GetFiles())
				{
					yield return new PlcProjectFile(item, this);
				}
				yield break;
			}

			// Any type other than File or Directory yields nothing.
			if (type != PlcProjectStorageType.Directory)
			{
				yield break;
			}

			foreach (var item in info.GetDirectories())
			{
				yield return new PlcProjectDirectory(item, this);
			}
		}

		public override IEnumerable<PlcProjectStorage> Items(PlcProjectStorageType type, string pattern)
		{
			if (type == PlcProjectStorageType.File)
			{
				foreach (var item in info.GetFiles(pattern))
				{
					yield return new PlcProjectFile(item, this);
				}
				yield break;
			}

			if (type != PlcProjectStorageType.Directory)
			{
				yield break;
			}

			foreach (var item in info.GetDirectories(pattern))
			{
				yield return new PlcProjectDirectory(item, this);
			}
		}

		public override IEnumerable<PlcProjectStorage> Items(PlcProjectStorageType type, string pattern, bool recursive)
		{
			if (recursive == false)
			{
				foreach (var item in Items(type, pattern))
				{
					yield return item;
				}

				yield break;
			}

			// Recursive file search across all subdirectories; as in Items(pattern, true), the
			// results carry no parent.
			if (type == PlcProjectStorageType.File)
			{
				foreach (var item in info.GetFiles(pattern, SearchOption.AllDirectories))
				{
					yield return new PlcProjectFile(item);
				}
				yield break;
			}

			if (type != PlcProjectStorageType.Directory)
			{
				yield break;
			}

			foreach (var item in info.GetDirectories(pattern, SearchOption.AllDirectories))
			{
				yield return new PlcProjectDirectory(item);
			}
		}
	}
}
