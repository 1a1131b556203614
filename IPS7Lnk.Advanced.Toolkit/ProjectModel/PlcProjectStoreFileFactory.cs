/*
 * Base for factories that turn a file storage into a file store by working out its format, then
 * passing the storage and format to CreateCore. Returning null for any storage it cannot handle
 * lets PlcProjectStore.Create move on to the next storage or factory.
 */
using System.Collections.Generic;
using System.Linq;

using IPS7Lnk.Advanced.ProjectModel.Storage;

namespace IPS7Lnk.Advanced.ProjectModel
{
	public abstract class PlcProjectStoreFileFactory : IPlcProjectStoreFactory
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly IPlcProjectFileFormatType[] _supportedFormatTypes;

		protected PlcProjectStoreFileFactory(IPlcProjectFileFormatType supportedFormatType)
		{
			if (supportedFormatType == null)
			{
				throw new System.ArgumentNullException(nameof(supportedFormatType));
			}

			_supportedFormatTypes= new[] {supportedFormatType};
		}

		protected PlcProjectStoreFileFactory(IEnumerable<IPlcProjectFileFormatType> supportedFormatTypes)
		{
			if (supportedFormatTypes == null)
			{
				throw new System.ArgumentNullException(nameof(supportedFormatTypes));
			}

			_supportedFormatTypes = supportedFormatTypes.ToArray();
		}

		/// <summary>
		/// Casting picks the IEnumerable overload, which copies the array instead of recursing.
		/// </summary>
		protected PlcProjectStoreFileFactory(params IPlcProjectFileFormatType[] supportedFormatTypes) : this((IEnumerable<IPlcProjectFileFormatType>) supportedFormatTypes)
		{
		}

		public IEnumerable<IPlcProjectFileFormatType> SupportedFormatTypes
		{
			get
			{
				return _supportedFormatTypes.ToArray();
			}
		}

		public IPlcProjectStore Create(PlcProjectStorage storage)
		{
			if (storage == null)
			{
				throw new System.ArgumentNullException(nameof(storage));
			}

			if (storage.Type == PlcProjectStorageType.File)
			{
				// A format the storage already carries takes precedence over any match on the
				// extension.
				PlcProjectFileFormat format = (storage as IPlcProjectFileStorage)?.Format;

				if (format == null && storage.Extension != null)
				{
					// Leading dots are dropped and the text is lower-cased. For example, an
					// extension of ".ABC" becomes "abc" and matches only a format type whose
					// Extension is exactly "abc".
					string extension = storage.Extension.TrimStart('.').ToLowerInvariant();

					for (int i = 0, l = _supportedFormatTypes.Length; i < l; i++)
					{
						IPlcProjectFileFormatType formatType = _supportedFormatTypes[i];

						if (formatType.Extension == extension)
						{
							// When a format type's Create does not yield a PlcProjectFileFormat,
							// that type is passed over and the search goes on with the next one.
							format = formatType.Create() as PlcProjectFileFormat;

							if (format != null)
							{
								break;
							}
						}
					}
				}

				if (format != null)
				{
					return CreateCore(storage, format);
				}
			}
			return null;
		}

		public override string ToString()
		{
			List<string> elements = new List<string>();

			for (int i = 0, l = _supportedFormatTypes.Length; i < l; i++)
			{
				elements.Add(_supportedFormatTypes[i].ToString());
			}

			return string.Join(@", ", elements);
		}

		protected abstract PlcProjectStoreFile CreateCore(PlcProjectStorage storage, PlcProjectFileFormat format);
	}
}
