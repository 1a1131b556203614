/*
 * Defines the abstract project root, whose name, devices and encoding all come from a data store
 * given at construction. Every load path ends in Load(PlcProjectStorage): file paths, byte arrays
 * and archives are wrapped as storage, and a project store is built from that storage. A static
 * ordered list of factories is then asked in turn for a project, and the project loads its data.
 * Saving reverses this: it builds a store from one storage and hands it the data store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Text;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;
using IPS7Lnk.Advanced.Toolkit;

namespace IPS7Lnk.Advanced
{
	[DebuggerDisplay("Name = {Name}")]
	public abstract class PlcProject
	{
		/// <summary>
		/// Factories are tried in list order and the first non-null result wins, so registered
		/// factories, which are appended at the end, are asked only after the built-in ones
		/// decline.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static List<IPlcProjectFactory> factories;

		/// <summary>
		/// Guards every read and change of the factory list.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static readonly object factoriesLock;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IPlcProjectDataStore dataStore;

		public PlcDeviceCollection Devices
		{
			get
			{
				return dataStore.Devices;
			}
		}

		public virtual Encoding Encoding
		{
			get
			{
				return dataStore.Format.Encoding;
			}
		}

		public string Name
		{
			get
			{
				return dataStore.ProjectName;
			}
			set
			{
				dataStore.ProjectName = value;
			}
		}

		protected IPlcProjectDataStore Store
		{
			get
			{
				return dataStore;
			}
		}

		static PlcProject()
		{
			factoriesLock = new object();
			factories = new List<IPlcProjectFactory>
			{
				DocumentProjectFactory.GetInstance(),
				StoreBackedProjectFactory.GetInstance(),
				StoreProviderProjectFactory.GetInstance(),
				DefaultProjectFactory.GetInstance(),
				ProjectFactory.GetInstance()
			};
		}

		/// <summary>
		/// The license handler is registered in this base constructor, before any derived
		/// constructor body runs.
		/// </summary>
		protected PlcProject(IPlcProjectDataStore store)
		{
			Guard.ArgumentNotNull(store, ResourceStrings.caa(-1055687419), allowNull: false);
			dataStore = store;
			CheckLicense();
		}

		public static PlcProject Create(IPlcProjectStore store)
		{
			Guard.ArgumentNotNull(store, ResourceStrings.caa(-1055687419), allowNull: false);
			lock (factoriesLock)
			{
				foreach (IPlcProjectFactory item in factories)
				{
					PlcProject plcProject = item.Create(store);
					if (plcProject != null)
					{
						return plcProject;
					}
				}
				// Null when every factory declines; the storage-based Load turns that null into a
				// FormatException.
				return null;
			}
		}

		public static PlcProject Load(string path)
		{
			Guard.NotNullOrEmpty(path, ResourceStrings.caa(-1055687399));
			path = Path.GetFullPath(path);
			if (!File.Exists(path))
			{
				throw new FileNotFoundException(ResourceStrings.caa(-1055687316), path);
			}
			return Load(new PlcProjectFile(path));
		}

		public static PlcProject Load(byte[] data, PlcProjectType type)
		{
			return Load(data, type, isArchive: false);
		}

		public static PlcProject Load(byte[] data, PlcProjectType type, bool isArchive)
		{
			Guard.ArgumentNotNull(data, ResourceStrings.caa(-1055687355), allowNull: false);
			// Archive data, and any Step7ProjectV5 data, is read as a zip; the memory stream is
			// disposed when Load returns, which is after the project has loaded.
			if (isArchive || type == PlcProjectType.Step7ProjectV5)
			{
				using MemoryStream memoryStream = new MemoryStream(data);
				return Load(new PlcProjectZipFile(memoryStream));
			}
			PlcProjectFileFormat plcProjectFileFormat = null;
			switch (type)
			{
			case default(PlcProjectType):
				plcProjectFileFormat = new DefaultFileFormat();
				break;
			case PlcProjectType.S7Watch:
				plcProjectFileFormat = new Utf8ProjectFormat();
				break;
			case PlcProjectType.IPS7:
				plcProjectFileFormat = new Utf8ProjectFileFormat();
				break;
			}
			// Any type other than the three handled above leaves the format null and is rejected.
			if (plcProjectFileFormat == null)
			{
				throw new ArgumentException(ResourceStrings.caa(-1055687336));
			}
			return Load(new PlcProjectFileData(data, plcProjectFileFormat));
		}

		public static PlcProject LoadArchive(byte[] data)
		{
			Guard.ArgumentNotNull(data, ResourceStrings.caa(-1055687355), allowNull: false);
			using MemoryStream memoryStream = new MemoryStream(data);
			return Load(new PlcProjectZipFile(memoryStream));
		}

		public static PlcProject LoadArchive(System.IO.Compression.ZipArchive archive)
		{
			Guard.ArgumentNotNull(archive, ResourceStrings.caa(-1055687247), allowNull: false);
			return Load(new PlcProjectZipFile(archive));
		}

		public static PlcProject Load(PlcProjectStorage storage)
		{
			Guard.ArgumentNotNull(storage, ResourceStrings.caa(-1055687293), allowNull: false);
			// Yields a File storage itself; for any other type it yields only the direct children
			// from Items(preload: true), one level deep, with no recursion.
			static IEnumerable<PlcProjectStorage> IterateFileStorage(PlcProjectStorage parent)
			{
				if (parent.Type == PlcProjectStorageType.File)
				{
					yield return parent;
				}
				else
				{
					IEnumerator<PlcProjectStorage> enumerator = parent.Items(preload: true).GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							PlcProjectStorage current = enumerator.Current;
							yield return current;
						}
					}
					finally
					{
						if (enumerator != null)
						{
							enumerator.Dispose();
						}
					}
				}
			}
			// A null store and a null project both raise FormatException, and data is loaded only
			// after a factory has produced the project.
			IPlcProjectStore plcProjectStore = PlcProjectStore.Create(IterateFileStorage(storage));
			if (plcProjectStore == null)
			{
				throw new FormatException(ResourceStrings.caa(-1055687275));
			}
			PlcProject plcProject = Create(plcProjectStore);
			if (plcProject == null)
			{
				throw new FormatException(ResourceStrings.caa(-1055687224));
			}
			plcProject.Load();
			return plcProject;
		}

		public static void RegisterFactory(IPlcProjectFactory factory)
		{
			Guard.ArgumentNotNull(factory, ResourceStrings.caa(-1055687645), allowNull: false);
			lock (factoriesLock)
			{
				// Registering the same factory twice is ignored.
				if (!factories.Contains(factory))
				{
					factories.Add(factory);
				}
			}
		}

		public static void UnregisterFactory(IPlcProjectFactory factory)
		{
			Guard.ArgumentNotNull(factory, ResourceStrings.caa(-1055687645), allowNull: false);
			lock (factoriesLock)
			{
				// Any listed factory can be removed, built-in ones included, since they share one
				// list.
				if (factories.Contains(factory))
				{
					factories.Remove(factory);
				}
			}
		}

		public virtual void Save(string path)
		{
			Guard.NotNullOrEmpty(path, ResourceStrings.caa(-1055687399));
			// Unlike Load(string), this makes no existence check, so the target file need not
			// exist.
			path = Path.GetFullPath(path);
			Save(new PlcProjectFile(path));
		}

		public virtual void Save(PlcProjectStorage storage)
		{
			Guard.ArgumentNotNull(storage, ResourceStrings.caa(-1055687293), allowNull: false);
			IPlcProjectStore plcProjectStore = PlcProjectStore.Create(new PlcProjectStorage[1]
			{
				storage
			});
			if (plcProjectStore == null)
			{
				throw new FormatException(ResourceStrings.caa(-1055687275));
			}
			Save(plcProjectStore);
		}

		protected virtual void Load()
		{
			dataStore.Load();
		}

		protected virtual void Save(IPlcProjectStore store)
		{
			store.Save(dataStore);
		}

		private void CheckLicense()
		{
			Licenser.RegisterLicenseHandler(this);
		}
	}
}
