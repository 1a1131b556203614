/*
 * Base for a single file in a project store, tied to a file storage and, when built through a
 * directory, to that directory store. Load and Save are sealed wrappers. Load calls LoadCore only
 * when the storage exists, and Save calls SaveCore inside the scope returned by the storage's
 * NormalizeAccess. Subclasses must implement LoadCore and read content through the TryRead
 * helpers. SaveCore throws NotSupportedException unless overridden.
 */
using System.IO;
using System.Text;

using IPS7Lnk.Advanced.ProjectModel.Storage;

namespace IPS7Lnk.Advanced.ProjectModel
{
	public abstract class PlcProjectStoreFile : PlcProjectStore
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private PlcProjectStoreDirectory _directory;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string _name;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private PlcProjectStorage _storage;

		protected PlcProjectStoreFile(PlcProjectStorage storage, PlcProjectFormat format) : base(format)
		{
			if (storage == null)
			{
				throw new System.ArgumentNullException(nameof(storage));
			}

			if (storage.Type != PlcProjectStorageType.File)
			{
				throw new System.ArgumentException(@"Given argument, ""storage"" is not a file.");
			}

			_storage = storage;
			_name     = _storage.Name;
		}

		/// <summary>
		/// The storage is looked up by name in the directory's storage. Directory stays null for
		/// stores built with the other constructor.
		/// </summary>
		protected PlcProjectStoreFile(PlcProjectStoreDirectory directory,
		                              string                   name,
		                              PlcProjectFormat         format) : base(format)
		{
			if (directory == null)
			{
				throw new System.ArgumentNullException(nameof(directory));
			}

			if (name == null)
			{
				throw new System.ArgumentNullException(nameof(name));
			}

			_directory = directory;
			_name     = name;
			_storage    = directory.Storage.Item(name, PlcProjectStorageType.File);
		}

		public PlcProjectStoreDirectory Directory
		{
			get
			{
				return _directory;
			}
		}

		public virtual Encoding Encoding
		{
			get
			{
				return Format.Encoding;
			}
		}

		public override string Name
		{
			get
			{
				return _name;
			}
		}

		public PlcProjectStorage Storage
		{
			get
			{
				return _storage;
			}
		}

		public sealed override void Load()
		{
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

			// The existence check is made on the other file's storage, while LoadCore then works
			// against this file's own storage. Only the directory and name are copied.
			if (store is PlcProjectStoreFile file && file._storage.Exists)
			{
				_directory = file._directory;
				_name   = file._name;

				LoadCore();
			}
		}

		public sealed override void Save()
		{
			// The scope is disposed after SaveCore returns, and also when SaveCore throws.
			using (_storage.NormalizeAccess())
			{
				SaveCore();
			}
		}

		public override void Save(IPlcProjectStore store)
		{
			if (store == null)
			{
				throw new System.ArgumentNullException(nameof(store));
			}

			if (store is PlcProjectStoreFile file)
			{
				_directory = file._directory;
				_name   = file._name;

				SaveCore();
			}
		}

		public override string ToString()
		{
			return $@"Storage: ""{_storage}""";
		}

		protected abstract void LoadCore();

		protected virtual void SaveCore()
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Both overloads forward to this file's own storage.
		/// </summary>
		protected bool TryRead(out StreamReader reader)
		{
			return _storage.TryRead(out reader);
		}

		protected bool TryRead(out BinaryReader reader)
		{
			return _storage.TryRead(out reader);
		}
	}
}
