/*
 * Ties a format type's name and extension to the concrete format class TFormat: Type reports that
 * class, and Create builds a new instance through its parameterless constructor.
 */
using System;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed class FileFormatType<TFormat> : PlcProjectFileFormatType where TFormat : PlcProjectFileFormat, new()
{
	internal FileFormatType(string name, string extension) : base(name, extension)
	{
	}

	public override Type Type
	{
		get
		{
			return typeof(TFormat);
		}
	}

	public override PlcProjectFormat Create()
	{
		return new TFormat();
	}
}
