/*
 * Renders a virtual node as a dotted path of its source identifiers followed by itself. It also
 * parses such a dotted path of local numbers back into a query identifier.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Lorvirix;

namespace Codabix
{
    public class CodabixVirtualNodeIdentifier : CodabixNodeIdentifier
    {
        public const char SeparatorChar = '.';
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixNodeIdentifierReadOnlyCollection sourceIdentifiers;
        public CodabixVirtualNodeIdentifier(long local, Guid global, CodabixNodeIdentifierReadOnlyCollection sourceIdentifiers) : base(local, global) => this.sourceIdentifiers = sourceIdentifiers;
        public CodabixNodeIdentifierReadOnlyCollection SourceIdentifiers { get => this.sourceIdentifiers; }
        /// <summary>
        /// Each '.'-separated part must parse as a long in invariant culture, or the method returns
        /// false with a null result. For example "3.17.42" gives [3, 17, 42], while "" or "3..42"
        /// has an empty part and fails.
        /// </summary>
        public static bool TryParseQueryIdentifier(string value, [NotNullWhen(true)] out CodabixNodeQueryIdentifier? queryIdentifier)
        {
            Guard.DenyNull(value, nameof(value), false);
            queryIdentifier = null;
            string[] values = value.Split(SeparatorChar);
            long[] numbers = new long[values.Length];
            for(int i = 0; i < values.Length; i++)
            {
                long number;
                if(!long.TryParse(values[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    return false;
                numbers[i] = number;
            }
            queryIdentifier = new(numbers);
            return true;
        }
        public override string ToString() => this.ToString(false);
        /// <summary>
        /// Source identifiers come first and this node last: sources with locals 3 and 17 and an
        /// own local of 42 give "3.17.42". The global form joins Guid strings the same way, but
        /// TryParseQueryIdentifier cannot read it back.
        /// </summary>
        public string ToString(bool useGlobalIdentifiers)
        {
            if(!useGlobalIdentifiers)
                return string.Join(SeparatorChar, this.sourceIdentifiers.Append(this).Select(identifier => identifier.Local.ToString("D", CultureInfo.InvariantCulture)));
            return string.Join(SeparatorChar, this.sourceIdentifiers.Append(this).Select(identifier => identifier.Global.ToString()));
        }
    }
}
