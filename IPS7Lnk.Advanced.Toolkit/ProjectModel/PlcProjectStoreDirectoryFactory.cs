/*
 * Base for factories that build directory stores, holding its own copy of the format types a
 * factory supports; derived factories implement Create.
 */
using System.Collections.Generic;
using System.Linq;

using IPS7Lnk.Advanced.ProjectModel.Storage;

namespace IPS7Lnk.Advanced.ProjectModel
{
	public abstract class PlcProjectStoreDirectoryFactory : IPlcProjectStoreFactory
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly IPlcProjectFormatType[] _supportedFormatTypes;

		protected PlcProjectStoreDirectoryFactory(IPlcProjectFormatType supportedFormatType)
		{
			if (supportedFormatType == null)
			{
				throw new System.ArgumentNullException(nameof(supportedFormatType));
			}

			_supportedFormatTypes= new[] {supportedFormatType};
		}

		protected PlcProjectStoreDirectoryFactory(IEnumerable<IPlcProjectFormatType> supportedFormatTypes)
		{
			if (supportedFormatTypes == null)
			{
				throw new System.ArgumentNullException(nameof(supportedFormatTypes));
			}

			_supportedFormatTypes = supportedFormatTypes.ToArray();
		}

		/// <summary>
		/// The cast selects the IEnumerable overload, so the array is copied instead of this
		/// constructor calling itself.
		/// </summary>
		protected PlcProjectStoreDirectoryFactory(params IPlcProjectFormatType[] supportedFormatTypes) : this((IEnumerable<IPlcProjectFormatType>) supportedFormatTypes)
		{
		}

		/// <summary>
		/// Returns a fresh copy on each call, so callers cannot change the factory's own array.
		/// </summary>
		public IEnumerable<IPlcProjectFormatType> SupportedFormatTypes
		{
			get
			{
				return _supportedFormatTypes.ToArray();
			}
		}

		public abstract IPlcProjectStore Create(PlcProjectStorage storage);

		/// <summary>
		/// Lists the supported format types joined by a comma and a space, or an empty string when
		/// there are none.
		/// </summary>
		public override string ToString()
		{
			List<string> elements = new List<string>();

			for (int i = 0, l = _supportedFormatTypes.Length; i < l; i++)
			{
				elements.Add(_supportedFormatTypes[i].ToString());
			}

			return string.Join(@", ", elements);
		}
	}
}
