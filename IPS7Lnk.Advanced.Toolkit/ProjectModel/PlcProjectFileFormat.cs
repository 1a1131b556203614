/*
 * Base for file-backed formats; it narrows the inherited Type to IPlcProjectFileFormatType by a
 * cast that holds because the constructor accepts only that type.
 */
using System;
using System.ComponentModel.Design;
using IPS7Lnk.Advanced.ProjectModel.Storage;
using IPS7Lnk.Advanced.Toolkit;

namespace IPS7Lnk.Advanced.ProjectModel
{
	public abstract class PlcProjectFileFormat : PlcProjectFormat
	{
		public IPlcProjectFileFormatType Type
		{
			get
			{
				return (IPlcProjectFileFormatType)base.Type;
			}
		}

		protected PlcProjectFileFormat(IPlcProjectFileFormatType type)
			: base(type)
		{
		}
	}
}
