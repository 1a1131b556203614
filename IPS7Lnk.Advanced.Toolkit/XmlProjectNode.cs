using System.Xml.Linq;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class XmlProjectNode : GuidedXmlElement
{
	public XmlProjectNode(string name)
	{
		this.SetName(name);
	}

	private XmlProjectNode(XElement element) : base(element)
	{
		this.Initialize(element);
	}

	public override XElement ToXElement()
	{
		XElement xelement = base.ToXElement();
		xelement.Add(new object[]
		{
			new XAttribute("v82", this.name),
			new XAttribute("v291", "HexByteString")
		});
		if (this.IsActive())
		{
			xelement.Add(new XAttribute("v291", this.IsActive()));
		}
		XElement xelement2 = new XElement("v278");
		foreach (FileLoggerConfig config in this.configs)
		{
			xelement2.Add(config.ToXElement());
		}
		xelement.Add(xelement2);
		return xelement;
	}

	private LookupCollection configs;

	private string description;

	private string name;
}
