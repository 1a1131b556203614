/*
 * Models a project directory as a tree: each node wraps a directory storage, and Load rebuilds its
 * child file and directory maps from what that storage lists, loading every child it keeps.
 * Subclasses choose which children are kept by overriding GetStoreFile, which keeps none by
 * default, and GetStoreDirectory. Children are keyed by their lower-cased names, so GetFile and
 * GetDirectory match names without regard to case and return null before Load has run or when
 * nothing matches. Save creates the storage when it is missing, then calls SaveCore, which throws
 * NotSupportedException unless overridden.
 */
using System.Collections.Generic;

using IPS7Lnk.Advanced.ProjectModel.Storage;

namespace IPS7Lnk.Advanced.ProjectModel
{
	public class PlcProjectStoreDirectory : PlcProjectStore
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Dictionary<string, PlcProjectStoreDirectory> _directories;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Dictionary<string, PlcProjectStoreFile> _files;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string _name;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private PlcProjectStoreDirectory _parent;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private PlcProjectStorage _storage;

		/// <summary>
		/// Root constructor: the node takes its name from the storage and has no parent.
		/// </summary>
		public PlcProjectStoreDirectory(PlcProjectStorage storage, PlcProjectFormat format) : base(format)
		{
			if (storage == null)
			{
				throw new System.ArgumentNullException(nameof(storage));
			}

			if (storage.Type != PlcProjectStorageType.Directory)
			{
				throw new System.ArgumentException(@"Argument, ""storage"" is not a directory.");
			}

			_storage = storage;
			_name     = _storage.Name;
		}

		/// <summary>
		/// Child constructor: the storage is looked up by name through the parent's storage.
		/// </summary>
		public PlcProjectStoreDirectory(PlcProjectStoreDirectory parent, string name, PlcProjectFormat format)
		    : base(format)
		{
			if (parent == null)
			{
				throw new System.ArgumentNullException(nameof(parent));
			}

			if (name == null)
			{
				throw new System.ArgumentNullException(nameof(name));
			}

			_parent = parent;
			_name   = name;
			_storage  = parent.Storage.Item(name, PlcProjectStorageType.Directory);
		}

		public override string Name
		{
			get
			{
				return _name;
			}
		}

		public PlcProjectStoreDirectory Parent
		{
			get
			{
				return _parent;
			}
		}

		public PlcProjectStorage Storage
		{
			get
			{
				return _storage;
			}
		}

		/// <summary>
		/// Yields nothing before the first Load.
		/// </summary>
		public IEnumerable<PlcProjectStoreDirectory> GetDirectories()
		{
			if (_directories != null)
			{
				foreach (PlcProjectStoreDirectory directory in _directories.Values)
				{
					yield return directory;
				}
			}
		}

		public PlcProjectStoreDirectory GetDirectory(string name)
		{
			if (name == null)
			{
				throw new System.ArgumentNullException(nameof(name));
			}

			if (_directories != null)
			{
				name = name.ToLowerInvariant();

				if ((_directories != null) && _directories.ContainsKey(name))
				{
					return _directories[name];
				}
			}

			return null;
		}

		public PlcProjectStoreFile GetFile(string name)
		{
			if (name == null)
			{
				throw new System.ArgumentNullException(nameof(name));
			}

			if (_files != null)
			{
				name = name.ToLowerInvariant();

				if ((_files != null) && _files.ContainsKey(name))
				{
					return _files[name];
				}
			}

			return null;
		}

		public IEnumerable<PlcProjectStoreFile> GetFiles()
		{
			if (_files != null)
			{
				foreach (PlcProjectStoreFile file in _files.Values)
				{
					yield return file;
				}
			}
		}

		/// <summary>
		/// Both maps are emptied before reading, so a repeated Load replaces earlier children
		/// instead of adding to them. A missing storage leaves the maps empty but non-null.
		/// </summary>
		public sealed override void Load()
		{
			if (_files == null)
			{
				_files = new Dictionary<string, PlcProjectStoreFile>();
			}
			else
			{
				_files.Clear();
			}

			if (_directories == null)
			{
				_directories = new Dictionary<string, PlcProjectStoreDirectory>();
			}
			else
			{
				_directories.Clear();
			}

			if (_storage.Exists)
			{
				LoadCore();
			}
		}

		public override void Load(IPlcProjectStore store)
		{
			if (store == null)
			{
				throw new System.ArgumentNullException(nameof(store));
			}

			// Only the parent and name are taken from the other directory. The children are then
			// reloaded from this node's own storage. Nothing happens if store is not a directory
			// or this node's storage does not exist.
			if (store is PlcProjectStoreDirectory directory && _storage.Exists)
			{
				_parent = directory._parent;
				_name = directory._name;

				Load();
			}
		}

		public sealed override void Save()
		{
			if (!_storage.Exists)
			{
				_storage.Create();
			}

			SaveCore();
		}

		public override void Save(IPlcProjectStore store)
		{
			if (store == null)
			{
				throw new System.ArgumentNullException(nameof(store));
			}

			// Unlike Save(), this overload does not create a missing storage before calling
			// SaveCore.
			if (store is PlcProjectStoreDirectory directory)
			{
				_parent = directory._parent;
				_name = directory._name;

				SaveCore();
			}
		}

		protected virtual PlcProjectStoreDirectory GetStoreDirectory(string name)
		{
			return new PlcProjectStoreDirectory(this, name, Format);
		}

		/// <summary>
		/// Returning null makes LoadCore skip the file, so this class loads no files unless a
		/// subclass overrides this.
		/// </summary>
		protected virtual PlcProjectStoreFile GetStoreFile(string name)
		{
			return null;
		}

		/// <summary>
		/// Files are loaded before subdirectories. Two entries whose names differ only in case map
		/// to the same key, so the second Add throws ArgumentException.
		/// </summary>
		protected virtual void LoadCore()
		{
			foreach (PlcProjectStorage storage in _storage.Items(PlcProjectStorageType.File))
			{
				string name = storage.Name;
				PlcProjectStoreFile file = GetStoreFile(name);

				if (file != null)
				{
					_files.Add(name.ToLowerInvariant(), file);

					file.Load();
				}
			}

			foreach (PlcProjectStorage storage in _storage.Items(PlcProjectStorageType.Directory))
			{
				string name = storage.Name;
				PlcProjectStoreDirectory directory = GetStoreDirectory(name);

				if (directory != null)
				{
					_directories.Add(name.ToLowerInvariant(), directory);

					directory.Load();
				}
			}
		}

		protected virtual void SaveCore()
		{
			throw new System.NotSupportedException();
		}
	}
}
