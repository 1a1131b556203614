/*
 * Keeps an ordered, process-wide list of store factories and picks a store for a set of storages
 * by asking each factory in turn. Concrete stores derive from this class and supply Name, Load and
 * Save. The factory list is read and changed only while holding _mutex. Every store is built with
 * a non-null format and calls the license registration during construction.
 */
using System.Collections.Generic;

using IPS7Lnk.Advanced.ProjectModel.Storage;
using IPS7Lnk.Advanced.Toolkit;

namespace IPS7Lnk.Advanced.ProjectModel
{
	public abstract class PlcProjectStore : IPlcProjectStore
	{
		/// <summary>
		/// Built-in factories, in the order Create tries them; factories added later by
		/// RegisterFactory go after these.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private static readonly List<IPlcProjectStoreFactory> _factories = new List<IPlcProjectStoreFactory>
		                                                                   {
		                                                                       new SiemensStoreDirectoryFactory(),
		                                                                       new AlternateStoreFileFactory(),
		                                                                       new ProjectFileStoreFactory(),
		                                                                       new DefaultStoreFileFactory(),
		                                                                       new SiemensStoreFileFactory()
		                                                                   };
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private static readonly object              _mutex     = new object();

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly PlcProjectFormat _format;

		protected PlcProjectStore(PlcProjectFormat format)
		{
			if (format == null)
			{
				throw new System.ArgumentNullException(nameof(format));
			}

			_format = format;

			// Runs inside the base constructor, so it happens before any derived constructor body
			// has run.
			RegisterLicense();
		}

		public virtual PlcProjectFormat Format
		{
			get
			{
				return _format;
			}
		}

		public abstract string Name { get; }

		public static IPlcProjectStore Create(IEnumerable<PlcProjectStorage> storages)
		{
			if (storages == null)
			{
				throw new System.ArgumentNullException(nameof(storages));
			}

			// Factory order outranks storage order: if the first factory matches only the third
			// storage and the second factory matches the first storage, the first factory's store
			// is returned. The storages sequence is enumerated again for each factory. Null is
			// returned when nothing matches or storages is empty.
			lock (_mutex)
			{
				foreach (IPlcProjectStoreFactory factory in _factories)
				{
					foreach (PlcProjectStorage storage in storages)
					{
						IPlcProjectStore store = factory.Create(storage);

						if (store != null)
						{
							return store;
						}
					}
				}
			}

			return null;
		}

		public abstract void Load();

		public abstract void Load(IPlcProjectStore store);

		public static void RegisterFactory(IPlcProjectStoreFactory factory)
		{
			if (factory == null)
			{
				throw new System.ArgumentNullException(nameof(factory));
			}

			lock (_mutex)
			{
				// Registering a factory that is already in the list, by Equals, does nothing.
				if (!_factories.Contains(factory))
				{
					_factories.Add(factory);
				}
			}
		}

		public abstract void Save();

		public abstract void Save(IPlcProjectStore store);

		public override string ToString()
		{
			return $@"Name: ""{Name}""";
		}

		public static void UnregisterFactory(IPlcProjectStoreFactory factory)
		{
			if (factory == null)
			{
				throw new System.ArgumentNullException(nameof(factory));
			}

			lock (_mutex)
			{
				if (_factories.Contains(factory))
				{
					_factories.Remove(factory);
				}
			}
		}

		private void RegisterLicense()
		{
			Licenser.RegisterLicenseHandler<PlcProjectStore>(this, System.Array.Empty<DefaultContext>());
		}
	}
}
