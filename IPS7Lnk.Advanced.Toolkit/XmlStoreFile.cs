/*
 * Base for store files read as XML: the sealed LoadCore tries to read the document and hands it to
 * the derived LoadDocument only when reading succeeds.
 */
using System.Xml.Linq;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

internal abstract partial class XmlStoreFile : PlcProjectStoreFile
{
	protected XmlStoreFile(PlcProjectStorage storage, PlcProjectFormat format) : base(storage, format)
	{
	}

	protected XmlStoreFile(PlcProjectStoreDirectory directory, string name, PlcProjectFormat format) : base(directory, name, format)
	{
	}

	protected abstract void LoadDocument(XDocument document);

	protected sealed override void LoadCore()
	{
		XDocument xdocument;
		// When reading fails, nothing is loaded and no error is raised here.
		if (this.TryReadDocument(out xdocument))
		{
			this.LoadDocument(xdocument);
		}
	}
}
