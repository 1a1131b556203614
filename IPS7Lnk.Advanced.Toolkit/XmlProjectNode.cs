/*
 * Named XML node that serializes itself with a fixed type attribute and writes its configs as
 * child elements under one container element.
 */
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
		XElement element = base.ToXElement();
		element.Add(new object[]
		{
			new XAttribute("v82", this.name),
			new XAttribute("v291", "HexByteString")
		});
		// The extra attribute is written only when the node is active, so an inactive node omits
		// it rather than writing false.
		if (this.IsActive())
		{
			element.Add(new XAttribute(ResourceStrings.caa(-1055688976), this.IsActive()));
		}
		XElement configsElement = new XElement("v278");
		// Each config adds its own element in collection order; an empty collection still writes
		// the empty container.
		foreach (FileLoggerConfig config in this.configs)
		{
			configsElement.Add(config.ToXElement());
		}
		element.Add(configsElement);
		return element;
	}

	private LookupCollection configs;

	private string description;

	private string name;
}
