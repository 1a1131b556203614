/*
 * Project file format that sets its Encoding to UTF-8.
 */
using System.Diagnostics;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed class Utf8ProjectFileFormat : PlcProjectFileFormat
{
	public Utf8ProjectFileFormat()
		: base(formatType)
	{
		Encoding = System.Text.Encoding.UTF8;
	}

	/// <summary>
	/// Static field initializers run before this static field is first read, so base(formatType)
	/// always receives the initialized value.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static readonly IPlcProjectFileFormatType formatType = PlcProjectFileFormatType.Of<Utf8ProjectFileFormat>(ResourceStrings.Get(-1055688664), XmlProjectStore.StoreIdentifier);
}
