using System.Collections.Generic;

namespace Codabix
{
    public partial class CodabixType
    {
        /// <summary>
        /// Creates a type without an identifier (automatic types such as enumerations).
        /// </summary>
        public CodabixType(
            string name,
            string displayName,
            string description,
            string fullName,
            CodabixTypeCode typeCode,
            IEnumerable<CodabixTypeField> fields = null,
            int? length = null,
            IReadOnlyList<int?> dimensions = null,
            IEnumerable<CodabixTypeValue> values = null,
            IEnumerable<ICodabixTypeValidator> validators = null,
            CodabixTypeValue defaultValue = null,
            object defaultValueRaw = null)
            : this(null, name, displayName, description, fullName, typeCode, fields, length, dimensions, values, validators, defaultValue, defaultValueRaw)
        {
        }

        /// <summary>
        /// Creates a well-known type with a fixed identifier over a simple underlying type.
        /// </summary>
        public CodabixType(long id, string name, string displayName, string description, string fullName, CodabixTypeCode underlyingTypeCode)
            : this((long?)id, name, displayName, description, fullName, underlyingTypeCode)
        {
        }

        internal IDictionary<string, int> GetFieldNameIndices() => this.AccessInternalFieldLookup();
    }
}
