/*
 * File project format whose encoding is set to UTF-8. It is registered under a format type built
 * from a display name and SettingsFileProjectStore's default store name.
 */
using System.Diagnostics;
using System.Text;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class Utf8ProjectFormat : PlcProjectFileFormat
{
	public Utf8ProjectFormat() : base(Utf8ProjectFormat.formatType)
	{
		base.Encoding = Encoding.UTF8;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static readonly IPlcProjectFileFormatType formatType = PlcProjectFileFormatType.Of<Utf8ProjectFormat>("S7 Diagnostic Monitor", SettingsFileProjectStore.DefaultStoreName);
}
