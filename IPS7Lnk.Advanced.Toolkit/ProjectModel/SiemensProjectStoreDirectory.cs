/*
 * Abstract directory store that adds no behaviour; its child constructor accepts only a parent of
 * this same subclass and passes everything to the base.
 */
using IPS7Lnk.Advanced.ProjectModel.Storage;

namespace IPS7Lnk.Advanced.ProjectModel
{
	public abstract class SiemensProjectStoreDirectory : PlcProjectStoreDirectory
	{
		protected SiemensProjectStoreDirectory(PlcProjectStorage storage, PlcProjectFormat format)
		    : base(storage, format)
		{
		}

		protected SiemensProjectStoreDirectory(SiemensProjectStoreDirectory parent,
		                                       string                      name,
		                                       PlcProjectFormat            format)
		    : base(parent, name, format)
		{
		}
	}
}
