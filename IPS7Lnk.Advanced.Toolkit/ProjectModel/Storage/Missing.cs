using IPS7Lnk.Advanced.ProjectModel;

namespace IPS7Lnk.Advanced.ProjectModel.Storage
{
	// A file storage that knows the format of its content.
	public interface IPlcProjectFileStorage
	{
		PlcProjectFileFormat Format { get; }
	}

	public partial class PlcProjectFile
	{
		private sealed partial class FileAttributeScope
		{
			private void Dispose(bool disposing)
			{
				if (attributes.HasValue && File.Exists(path))
				{
					File.SetAttributes(path, attributes.Value);
				}
			}
		}
	}
}

// the licence context an ExceptionFactory is handed (the licence code that uses it is not built)
internal sealed class LicenseContext
{
}


// the format type of a project format that is no file format (the counterpart of FileFormatType)
internal sealed class ProjectFormatType<TFormat> : PlcProjectFormatType where TFormat : PlcProjectFormat, new()
{
	internal ProjectFormatType(string name) : base(name)
	{
	}

	public override System.Type Type => typeof(TFormat);

	public override PlcProjectFormat Create() => new TFormat();
}
