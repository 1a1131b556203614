/*
 * Represents a WSDL operation whose input and output messages are held as qualified names and
 * resolved to WsdlMessage objects only when first read. Parsing needs at least one of the input or
 * output children with a message attribute; the name-only constructor makes a placeholder with no
 * messages. Message lookups go through the shared WsdlDocument, and a name it cannot find yields a
 * placeholder message with HasDefinition false, which is cached like a found one.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlOperation
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WsdlDocument _document;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _nameInput;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _nameOutput;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WsdlMessage _input;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WsdlMessage _output;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _hasDefinition;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _name;

        /// <summary>
        /// Placeholder operation: both message names are null, so InputMessage and OutputMessage
        /// return null.
        /// </summary>
        internal WsdlOperation(WsdlDocument document, XName name)
        {
            _name = name;
            _document = document;
            _nameInput = null;
            _nameOutput = null;
            _hasDefinition = false;
        }

        /// <summary>
        /// Throws ArgumentException when the name is missing or when neither an input nor an output
        /// message attribute exists.
        /// </summary>
        internal WsdlOperation(WsdlDocument document, XElement element)
        {
            _document = document;

            XAttribute attrName = element.Attribute("name");
            if (attrName == null)
            {
                throw new ArgumentException("Attribute 'name' is missing.");
            }

            _name = document.ResolveQualifiedName(attrName.Value);

            // An input or output element without a message attribute counts as absent.
            var inputAttribute = element.Element(WsdlElementNames.InputName)?.Attribute("message");
            var outputAttribute = element.Element(WsdlElementNames.OutputName)?.Attribute("message");

            // An operation with only an input or only an output is accepted; its other message
            // property returns null.
            if (inputAttribute == null && outputAttribute == null)
            {
                throw new ArgumentException("Attribute 'names' for input or output messages are missing.");
            }

            if (inputAttribute != null)
            {
                _nameInput = document.ResolveQualifiedName(inputAttribute.Value);
            }

            if (outputAttribute != null)
            {
                _nameOutput = document.ResolveQualifiedName(outputAttribute.Value);
            }

            _hasDefinition = true;
        }

        public bool HasDefinition => _hasDefinition;

        public XName Name => _name;

        public WsdlMessage InputMessage
        {
            get
            {
                // The lookup runs once; afterwards the cached message is returned, whether found
                // or a placeholder.
                if (_input == null && _nameInput != null)
                {
                    // Only the local part of the stored name is passed back through
                    // ResolveQualifiedName before the lookup.
                    var name = _document.ResolveQualifiedName(_nameInput.LocalName);
                    _input = _document.Message(name);
                    if (_input == null)
                    {
                        // When the document has no such message, a placeholder named with the
                        // originally resolved name is cached instead of null.
                        _input = new WsdlMessage(_document, _nameInput);
                    }
                }

                return _input;
            }
        }
        public WsdlMessage OutputMessage
        {
            get
            {
                // Same lazy resolve-and-cache steps as InputMessage, applied to the output message
                // name.
                if (_output == null && _nameOutput != null)
                {
                    XName name = _document.ResolveQualifiedName(_nameOutput.LocalName);
                    _output = _document.Message(name);
                    if (_output == null)
                    {
                        _output = new WsdlMessage(_document, _nameOutput);
                    }
                }

                return _output;
            }
        }
    }
}
