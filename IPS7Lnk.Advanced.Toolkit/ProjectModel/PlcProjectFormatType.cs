/*
 * Keeps a process-wide registry of format type descriptors keyed by format class. Each descriptor
 * is created lazily and the same instance is handed out afterwards. Subclasses supply the
 * described class and a Create method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IPS7Lnk.Advanced.Toolkit;

namespace IPS7Lnk.Advanced.ProjectModel
{
	public abstract class PlcProjectFormatType : IPlcProjectFormatType
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static object syncRoot = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static Dictionary<Type, IPlcProjectFormatType> formatTypes = new Dictionary<Type, IPlcProjectFormatType>();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string formatName;

		public string Name
		{
			get
			{
				return formatName;
			}
		}

		public abstract Type Type { get; }

		internal PlcProjectFormatType(string name)
		{
			// Names are stored trimmed; the public Of overloads reject null or empty names before
			// construction.
			formatName = name.Trim();
		}

		public static IPlcProjectFormatType Of<T>(string name) where T : PlcProjectFormat, new()
		{
			Guard.NotNullOrEmpty(name, ResourceStrings.caa(-1055687627));
			return Of<T>(() => new ProjectFormatType<T>(name));
		}

		public override string ToString()
		{
			return formatName;
		}

		/// <summary>
		/// The create delegate runs inside the lock and only on the first request for T, so
		/// concurrent first calls still produce a single descriptor; later calls ignore their
		/// delegate.
		/// </summary>
		protected static IPlcProjectFormatType Of<T>(Func<IPlcProjectFormatType> create) where T : PlcProjectFormat, new()
		{
			Guard.ArgumentNotNull(create, ResourceStrings.caa(-1055688833), allowNull: false);
			IPlcProjectFormatType plcProjectFormatType = null;
			Type typeFromHandle = typeof(T);
			lock (syncRoot)
			{
				if (!formatTypes.TryGetValue(typeFromHandle, out plcProjectFormatType))
				{
					plcProjectFormatType = create();
					formatTypes.Add(typeFromHandle, plcProjectFormatType);
				}
				return plcProjectFormatType;
			}
		}

		public abstract PlcProjectFormat Create();
	}
}
