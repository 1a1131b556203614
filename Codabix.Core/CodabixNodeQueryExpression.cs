using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Lorvirix;

namespace Codabix
{
    /// <summary>
    /// Defines a replaceable expression for a common query of the <see cref="ICodabixNode.GetValueAsync(CodabixNodeQueryExpression)"/> context.
    /// </summary>
    public class CodabixNodeQueryExpression
    {
        private readonly string _text;
        private readonly List<(int, int, CodabixNodeQueryIdentifier?)> _identifiers;

        private CodabixNodeQueryExpression(string text, List<(int, int, CodabixNodeQueryIdentifier?)> identifiers)
        {
            _ = text.DenyNull(nameof(text));
            _ = identifiers.DenyNull(nameof(identifiers));
            _text = text;
            _identifiers = identifiers;
        }

        /// <summary>
        /// Attempts to convert a text into a <see cref="CodabixNodeQueryExpression"/> instance.
        /// </summary>
        /// <param name="text">The expression text to convert.</param>
        /// <param name="expression">The parsed expression if the conversion succeeded.</param>
        /// <returns><b>True</b> if the text could be converted, <b>False</b> otherwise.</returns>
        public static bool TryParse(string text, [MaybeNullWhen(false)] out CodabixNodeQueryExpression expression)
        {
            try
            {
                expression = Parse(text);
                return true;
            }
            catch (Exception e) when (e.CanCatch())
            {
                expression = null;
                return false;
            }
        }

        public static CodabixNodeQueryExpression Parse(string expressionText)
        {
            var identifiers = new List<(int, int, CodabixNodeQueryIdentifier?)>();

            var i = 0;
            while (true)
            {
                i = expressionText.IndexOf('$', i);
                if (i < 0)
                    break;

                if (i + 1 == expressionText.Length)
                    throw new ArgumentException(CodabixCoreResources.TheExpressionIsInvalidTheLastDollarSignIsIncomplete);

                int j;
                switch (expressionText[i + 1])
                {
                    case '$':
                        j = i + 2;
                        identifiers.Add((i, j, null));
                        break;
                    case '{':
                        j = expressionText.IndexOf('}', i + 2);
                        if (j < 0)
                            throw new ArgumentException(CodabixCoreResources.TheExpressionIsInvalidOpeningBraceIsNotClosed);

                        var identifierText = expressionText.AsSpan()[(i + 2)..j];

                        CodabixNodeQueryIdentifier identifier;
                        if (identifierText.Length > 0 && identifierText[0] == CodabixNodePath.NodePathSeparator)
                        {
                            identifier = new CodabixNodePath(identifierText.ToString());
                        }
                        else if (Guid.TryParse(identifierText, out Guid guidId))
                        {
                            identifier = guidId;
                        }
                        else if (long.TryParse(identifierText, NumberStyles.Integer, CultureInfo.InvariantCulture, out long longId))
                        {
                            identifier = longId;
                        }
                        else
                        {
                            throw new ArgumentException(
                                CodabixCoreResources.ForTheExpressionTheIdentifier
                                + identifierText.ToString()
                                + CodabixCoreResources.CouldNotBeIdentifiedAsAStringGuidOrLong
                                );
                        }

                        ++j; // move index after '}'

                        identifiers.Add((i, j, identifier));
                        break;
                    default:
                        throw new ArgumentException(
                            CodabixCoreResources.ASingleDollarSignIsFoundAfterFirstOccurence
                            + expressionText[i + 1]
                            + CodabixCoreResources.TryToUseADoubleDollarSign
                            );
                }

                i = j;
            }

            return new CodabixNodeQueryExpression(expressionText, identifiers);
        }

        /// <summary>
        /// Gets the identifiers defined in the expression.
        /// </summary>
        public IEnumerable<CodabixNodeQueryIdentifier> Identifiers
        {
            get { return _identifiers.Where(i => i.Item3 is not null).Select(i => i.Item3!); }
        }

        /// <summary>
        /// Replaces the identifiers with evaluated values and returns the new string result.
        /// </summary>
        /// <param name="expressionEvaluator">Replace each identifier with the result from this function.</param>
        /// <returns>Evaluated and replaced expression text.</returns>
        public string Replace(Evaluator expressionEvaluator)
        {
            _ = expressionEvaluator.DenyNull(nameof(expressionEvaluator));

            if (_identifiers.Count == 0)
                return _text;

            var builder = new StringBuilder();
            var lastIndex = 0;
            foreach (var (index, nextIndex, identifier) in _identifiers)
            {
                builder.Append(_text, lastIndex, index - lastIndex);
                if (identifier is null)
                    builder.Append('$');
                else
                    builder.Append(expressionEvaluator(identifier));
                lastIndex = nextIndex;
            }

            builder.Append(_text, lastIndex, _text.Length - lastIndex);
            return builder.ToString();
        }

        /// <summary>
        /// Gets the original text.
        /// </summary>
        /// <returns>The original text.</returns>
        public override string ToString() => _text;

        /// <summary>
        /// Defines the delegate for replacing the evaluated value for each identifier in the expression.
        /// </summary>
        /// <param name="identifier">The identifier that was parsed in the expression.</param>
        /// <returns>The value of the <see cref="ICodabixNode.Value"/> that can be represented as <see cref="String"/>.</returns>
        public delegate string Evaluator(CodabixNodeQueryIdentifier identifier);
    }
}
