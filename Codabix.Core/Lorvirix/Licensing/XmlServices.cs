/*
 * Defines the XML names of the licensing format, all in one namespace, and gathers the feature
 * elements a container holds.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
namespace Lorvirix.Licensing
{
	internal static partial class Namespace
	{
		public static readonly String Value = "https://www.codabix.com/licenser/";

		public static readonly XName License = XName.Get("license", Namespace.Value);
		public static readonly XName Product = XName.Get("product", Namespace.Value);
		public static readonly XName Feature = XName.Get("feature", Namespace.Value);
		public static readonly XName User = XName.Get("user", Namespace.Value);
		public static readonly XName Cache = XName.Get("cache", Namespace.Value);
		public static readonly XName Data = XName.Get("data", Namespace.Value);

		/// <summary>
		/// For a product element, elements parsed from its cache child come first, then its direct
		/// feature children. Other containers yield only their feature children. Results are
		/// produced lazily, so the null check runs when enumeration starts.
		/// </summary>
		public static IEnumerable<XElement> ReadElements(XContainer container)
		{
			Guard.DenyNull(container, nameof(container), false);

			if (container.NodeType == XmlNodeType.Element && ((XElement)container).Name == Namespace.Product)
			{
				var cache = container.Element(Namespace.Cache);
				if (cache != null)
				{
					foreach (XElement element in ParseElement(cache))
					{
						yield return element;
					}
				}
			}

			foreach (XElement element in container.Elements(Namespace.Feature))
			{
				yield return element;
			}
		}
	}
}
