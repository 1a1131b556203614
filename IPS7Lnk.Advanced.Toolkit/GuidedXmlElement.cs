/*
 * Writes a GUID-identified object as an XML element and can restore its id from one. ToXElement
 * builds an element named by GetElementName, or by the runtime type name when that name is null or
 * blank, and adds the id as an uppercase attribute. The XElement constructor calls this() first
 * and then Initialize, which reads the same attribute back.
 */
using System;
using System.Xml.Linq;

/// <summary>
/// Represents an object identified by a GUID that can be written to and read from XML.
/// </summary>
internal abstract class GuidedXmlElement : GuidIdentifiedObject
{
    #region 构造函数

    protected GuidedXmlElement()
    {
    }

    protected GuidedXmlElement(XElement element)
        : this()
    {
        Initialize(element);
    }

    #endregion

    #region 公开方法

    public virtual XElement ToXElement()
    {
        // Trimming and the empty check below map both null and whitespace-only names to null; for
        // example, "  " trims to "" and then falls back to GetType().Name.
        string elementName = GetElementName()?.Trim();

        if (elementName == string.Empty)
        {
            elementName = null;
        }

        return new XElement(elementName ?? GetType().Name, new XAttribute(ResourceStrings.GetString(-1055695739), GetId().ToString(ResourceStrings.GetString(-1055690583)).ToUpper()));
    }

    #endregion

    #region 受保护方法

    protected abstract string GetElementName();

    #endregion

    #region 私有方法

    private void Initialize(XElement element)
    {
        Guard.ArgumentNotNull(element, ResourceStrings.GetString(-1055695718), false);

        XAttribute idAttribute = element.Attribute(ResourceStrings.GetString(-1055695739));
        if (idAttribute != null)
        {
            // A missing attribute leaves the id unchanged, but a value that is not a valid GUID
            // makes the Guid constructor throw FormatException.
            SetId(new Guid(idAttribute.Value));
        }
    }

    #endregion
}
