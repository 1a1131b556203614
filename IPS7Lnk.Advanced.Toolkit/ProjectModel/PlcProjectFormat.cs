/*
 * Holds a format's type descriptor and its text encoding; the encoding starts as Encoding.Default,
 * and ToString shows the type descriptor.
 */
using System;
using System.Diagnostics;
using System.Text;
using IPS7Lnk.Advanced.Toolkit;

namespace IPS7Lnk.Advanced.ProjectModel
{
	public abstract class PlcProjectFormat
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Encoding encoding;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IPlcProjectFormatType formatType;

		public Encoding Encoding
		{
			get
			{
				return encoding;
			}
			set
			{
				// Assigning null resets the encoding to Encoding.Default, so Encoding never
				// returns null.
				encoding = value ?? Encoding.Default;
			}
		}

		public IPlcProjectFormatType Type
		{
			get
			{
				return formatType;
			}
		}

		protected PlcProjectFormat(IPlcProjectFormatType type)
		{
			Guard.ArgumentNotNull(type, ResourceStrings.caa(-1055688856), allowNull: false);
			formatType = type;
			encoding = Encoding.Default;
		}

		public override string ToString()
		{
			return formatType.ToString();
		}
	}
}
