using System;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed class FileFormatType<T0> : PlcProjectFileFormatType where T0 : PlcProjectFileFormat, new()
{
	internal FileFormatType(string name, string extension) : base(name, extension)
	{
	}

	public override Type Type
	{
		get
		{
			return typeof(T0);
		}
	}

	public override PlcProjectFormat Create()
	{
		return new T0();
	}
}
