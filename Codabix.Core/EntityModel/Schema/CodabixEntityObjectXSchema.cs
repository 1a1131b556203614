/*
 * Builds an entity object schema from an XML element, which is either a schema-form element (one
 * that IsSchemaElement accepts) or a plain instance-form element. The Load overloads reduce a file
 * or stream to an XDocument, then to one element, and wrap that element. Before the element is
 * stored, static helpers run inside the base constructor call to derive the signature and node
 * type. GetMembersCore enumerates lazily: inherited members come first, then one member schema per
 * declared child, or per child element and attribute. Nested complex elements become new instances
 * of this same class, so deeper levels are only read when their own members are enumerated.
 */
using Lorvirix;
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;

namespace Codabix.EntityModel.Schema
{
    /// <summary>
    /// Represents an XML schema for a Codabix entity.
    /// </summary>
    public class CodabixEntityObjectXSchema : CodabixEntityObjectSchema, ICodabixEntityXSchema
    {
        /// <summary>
        /// Source of the signature and of every XML-derived member; hidden from the debugger view
        /// and exposed both as Element and, through the interface, as Node.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XElement element;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityObjectXSchema"/> class with the specified XML element.
        /// </summary>
        /// <param name="element">The XML element representing the entity schema.</param>
        protected CodabixEntityObjectXSchema(XElement element) : base(GetSignature(element), GetType(element))
        {
            // The base constructor arguments GetSignature(element) and GetType(element) are
            // evaluated before this body runs, so they see the element before this check does.
            Guard.DenyNull(element, @"element");

            this.element = element;
        }

        /// <summary>
        /// Gets the XML element representing the entity schema.
        /// </summary>
        public XElement Element
        {
            get { return this.element; }
        }

        /// <summary>
        /// Gets the XML node representing the entity schema.
        /// </summary>
        XNode ICodabixEntityXSchema.Node
        {
            // Explicit interface implementation: callers holding an ICodabixEntityXSchema get the
            // same element, typed as XNode.
            get { return this.Element; }
        }

        /// <summary>
        /// Loads an entity schema from an XML file.
        /// </summary>
        /// <param name="filePath">The path of the XML file.</param>
        /// <returns>The loaded entity schema.</returns>
        public static ICodabixEntityObjectSchema Load(string filePath)
        {
            Guard.DenyNullOrEmpty(filePath, @"filePath");

            // A missing path is reported as a FileNotFoundException with no message or file name,
            // before XDocument.Load is attempted.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException();
            }

            return Load(XDocument.Load(filePath));
        }

        /// <summary>
        /// Loads an entity schema from a stream.
        /// </summary>
        /// <param name="stream">The stream containing the XML data.</param>
        /// <returns>The loaded entity schema.</returns>
        public static ICodabixEntityObjectSchema Load(Stream stream)
        {
            Guard.DenyNull(stream, @"stream");

            return Load(XDocument.Load(stream));
        }

        /// <summary>
        /// Loads an entity schema from an XML document.
        /// </summary>
        /// <param name="document">The XML document containing the entity schema.</param>
        /// <returns>The loaded entity schema.</returns>
        public static ICodabixEntityObjectSchema Load(XDocument document)
        {
            Guard.DenyNull(document, @"document");

            var element = document.Root;

            // For a schema-form root, the schema wraps the complex element found under the root's
            // element declaration rather than the root itself; an instance-form root is wrapped as
            // it is.
            if (element.IsSchemaElement())
            {
                element = element.GetElementElement();
                // If GetElementElement finds nothing, element stays null and that null is what is
                // passed to the constructor.
                if (element != null)
                {
                    element = element.GetComplexElement();
                }
            }

            return new CodabixEntityObjectXSchema(element);
        }

        /// <summary>
        /// Every XML-loaded schema is typed as a folder node; the element is only null-checked and
        /// has no effect on the result.
        /// </summary>
        private static CodabixEntityType GetType(XElement element)
        {
            Guard.DenyNull(element, @"element");

            return CodabixEntityType.GetType(CodabixNodeType.Folder);
        }

        /// <summary>
        /// A schema-form element with name="Order_Type" gets the signature "Order_Type", and the
        /// base Name later strips "_Type" and "Key" from it, giving "Order". Without that
        /// attribute, or for an instance-form element, the local name is used, so &lt;Order&gt;
        /// gives "Order".
        /// </summary>
        private static string GetSignature(XElement element)
        {
            Guard.DenyNull(element, @"element");

            if (element.IsSchemaElement())
            {
                XAttribute nameAttribute = element.Attribute(@"name");
                if (nameAttribute != null)
                {
                    return nameAttribute.Value;
                }
            }

            return element.Name.LocalName;
        }

        /// <summary>
        /// Maps an XSD type name to a Codabix value type. A null name gives String, and any name
        /// not matched by a branch also falls back to String.
        /// </summary>
        private static CodabixType GetValueType(string typeText)
        {
            if (typeText == null)
            {
                return CodabixTypes.String;
            }

            // Only the text after the first colon is compared, so "xs:long" is matched as "long"
            // and yields Int64.
            int index = typeText.IndexOf(':');
            if (index != -1)
            {
                typeText = typeText.Substring(index + 1, typeText.Length - (index + 1));
            }

            if (typeText == @"anySimpleType") {
                return CodabixTypes.String;
            } else if (typeText == @"base64Binary") {
                return CodabixTypes.Blob;
            } else if (typeText == @"boolean") {
                return CodabixTypes.Boolean;
            } else if (typeText == @"byte") {
                return CodabixTypes.Byte;
            } else if (typeText == @"date" || typeText == @"time") {
                return CodabixTypes.String;
            } else if (typeText == @"dateTime") {
                return CodabixTypes.Double;
            } else if (typeText == @"dateTime" || typeText == @"dateTimeOffset") {
                return CodabixTypes.Double;
            } else if (typeText == @"dayTimeDuration" || typeText == @"duration") {
                return CodabixTypes.String;
            } else if (typeText == @"decimal") {
                return CodabixTypes.Single;
            } else if (typeText == @"decimal") {
                return CodabixTypes.Single;
            } else if (typeText == @"gDay" || typeText == @"gMonthDay" || typeText == @"gYearMonth") {
                return CodabixTypes.Int32;
            } else if (typeText == @"hexBinary") {
                return CodabixTypes.Blob;
            } else if (typeText == @"int") {
                return CodabixTypes.Int32;
            } else if (typeText == @"integer" || typeText == @"language") {
                return CodabixTypes.String;
            } else if (typeText == @"long") {
                return CodabixTypes.Int64;
            } else if (typeText == @"negativeInteger") {
                return CodabixTypes.Byte;
            } else if (typeText == @"nonNegativeInteger") {
                return CodabixTypes.UInt16;
            } else if (typeText == @"nonPositiveInteger") {
                return CodabixTypes.UInt32;
            } else if (typeText == @"normalizedString") {
                return CodabixTypes.String;
            }
            return CodabixTypes.String;
        }

        /// <summary>
        /// Creates a new instance of the entity represented by the entity schema.
        /// </summary>
        /// <param name="identifier">The optional identifier for the entity.</param>
        /// <returns>The created entity instance.</returns>
        public override ICodabixEntity CreateEntity(Guid? identifier)
        {
            // With no identifier, the constructor without one is used, which leaves identifier
            // assignment to CodabixEntityObject.
            if (identifier.HasValue == false)
            {
                return new CodabixEntityObject(this);
            }

            return new CodabixEntityObject(this, identifier.Value);
        }

        /// <summary>
        /// Gets the members of the entity schema.
        /// </summary>
        /// <returns>The members of the entity schema.</returns>
        protected override IEnumerable<ICodabixEntityMemberSchema> GetMembersCore()
        {
            // Base members are yielded before any XML-derived ones, so they always come first in
            // enumeration order.
            foreach (ICodabixEntityMemberSchema member in base.GetMembers())
            {
                yield return member;
            }

            // A schema-form element contributes only its element and group children, while an
            // instance-form element contributes every child element and every attribute.
            if (this.Element.IsSchemaElement())
            {
                foreach (XElement childElement in this.Element.GetElementElements())
                {
                    yield return this.CreateMemberSchema(childElement);
                }
                foreach (XElement childElement in this.Element.GetGroupElements())
                {
                    yield return this.CreateMemberSchema(childElement);
                }
            }
            else
            {
                // In instance form, <Order id="1"><Line/></Order> yields a member for Line, which
                // is an object member if Line is not a schema element, followed by a string value
                // member id.
                foreach (XElement childElement in this.Element.Elements())
                {
                    yield return this.CreateMemberSchema(childElement);
                }

                foreach (XAttribute attribute in this.Element.Attributes())
                {
                    yield return this.CreateMemberSchema(attribute);
                }
            }
        }

        /// <summary>
        /// Attributes carry no type information, so every attribute member is a String value whose
        /// signature and name are both the attribute's local name.
        /// </summary>
        private ICodabixEntityMemberSchema CreateMemberSchema(XAttribute element)
        {
            CodabixEntityType type = CodabixEntityType.GetType(CodabixNodeType.Value, null, CodabixTypes.String);
            return new CodabixEntityValueMemberSchema(this, element.Name.LocalName, type, element.Name.LocalName);
        }

        private ICodabixEntityMemberSchema CreateMemberSchema(XElement element)
        {
            // Stays null for a schema-form element that is neither a value element nor an object
            // element, and that null is then yielded as a member.
            ICodabixEntityMemberSchema member = null;

            if (element.IsSchemaElement())
            {
                if (element.IsValueElement())
                {
                    // Value and object declarations are expected to carry a name attribute,
                    // because its Value is read without a null check.
                    string name = element.Attribute(@"name").Value;
                    CodabixType type = CodabixTypes.String;
                    string signature = element.Attribute(@"type")?.Value;

                    // A group child replaces the type attribute as the signature, using the
                    // group's name or else the element name plus "Key" (name "Id" gives "IdKey").
                    // The value type then comes from the key element's base attribute. Without a
                    // group, the type stays String.
                    XElement groupElement = element.GetGroupElement();
                    if (groupElement != null)
                    {
                        signature = groupElement.Attribute(@"name")?.Value ?? name + "Key";
                        XElement keyElement = groupElement.GetKeyElement();
                        if (keyElement != null)
                        {
                            type = GetValueType(keyElement.Attribute(@"base")?.Value);
                        }
                    }

                    member = new CodabixEntityValueMemberSchema(this, signature, CodabixEntityType.GetType(CodabixNodeType.Value, null, type), name);
                }
                else if (element.IsObjectElement())
                {
                    string name = element.Attribute(@"name").Value;
                    string signature = element.Attribute(@"type")?.Value;

                    // An inline complex child turns the declaration into an object member whose
                    // schema is a new instance of this class around that child. Without one, it
                    // becomes a value typed from its type attribute, and a missing attribute
                    // leaves String.
                    ICodabixEntityObjectSchema complexSchema = null;
                    XElement complexElement = element.GetComplexElement();
                    if (complexElement != null)
                    {
                        complexSchema = new CodabixEntityObjectXSchema(complexElement);
                    }

                    if (complexSchema == null)
                    {
                        CodabixType type = CodabixTypes.String;
                        if (complexSchema == null && signature != null)
                        {
                            type = GetValueType(signature);
                        }
                        member = new CodabixEntityValueMemberSchema(this, signature, CodabixEntityType.GetType(CodabixNodeType.Value, null, type), name);
                    }
                    else
                    {
                        // The quantity starts at Once. It is raised by a minOccurs above 1, then
                        // by a numeric maxOccurs only when that is larger, so minOccurs="3"
                        // maxOccurs="2" gives 3. The parsed integer is cast directly into
                        // CodabixEntityMemberQuantity.
                        CodabixEntityMemberQuantity maxOccurs = CodabixEntityMemberQuantity.Once;
                        string minOccursValue = element.Attribute(@"minOccurs")?.Value;
                        if (minOccursValue != null && Int32.TryParse(minOccursValue, out int min) && min > 1)
                        {
                            maxOccurs = (CodabixEntityMemberQuantity)min;
                        }

                        // A maxOccurs of "unbounded" gives Unbound regardless of minOccurs, and
                        // any other non-numeric value leaves the quantity unchanged.
                        string maxOccursValue = element.Attribute(@"maxOccurs")?.Value;
                        if (maxOccursValue != null)
                        {
                            if (Int32.TryParse(maxOccursValue, out int max))
                            {
                                if (max > 1 && max > (int)maxOccurs)
                                {
                                    maxOccurs = (CodabixEntityMemberQuantity)max;
                                }
                            }
                            else if (maxOccursValue == @"unbounded")
                            {
                                maxOccurs = CodabixEntityMemberQuantity.Unbound;
                            }
                        }

                        member = new CodabixEntityObjectMemberSchema(this, complexSchema, name, maxOccurs);
                    }
                }
            }
            else
            {
                // A non-schema child becomes an object member named by its local name, with a
                // nested schema over the same element. Its children and attributes are read only
                // when that nested schema's members are enumerated, and no quantity is passed.
                member = new CodabixEntityObjectMemberSchema(this, new CodabixEntityObjectXSchema(element), element.Name.LocalName);
            }
            return member;
        }
    }
}
