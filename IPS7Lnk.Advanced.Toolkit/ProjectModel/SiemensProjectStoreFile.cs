/*
 * Abstract file store that adds no behaviour; its directory constructor accepts only the matching
 * directory subclass and passes everything to the base.
 */
using IPS7Lnk.Advanced.ProjectModel.Storage;

namespace IPS7Lnk.Advanced.ProjectModel
{
	public abstract class SiemensProjectStoreFile : PlcProjectStoreFile
	{
		protected SiemensProjectStoreFile(PlcProjectStorage storage, PlcProjectFormat format)
		    : base(storage, format)
		{
		}

		protected SiemensProjectStoreFile(SiemensProjectStoreDirectory directory,
		                                  string                       name,
		                                  PlcProjectFormat             format)
		    : base(directory, name, format)
		{
		}
	}
}
