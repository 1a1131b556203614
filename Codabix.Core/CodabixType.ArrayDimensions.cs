using System.Collections.Generic;

namespace Codabix
{
    public partial class CodabixType
    {
        /// <summary>
        /// The dimensions of an array type (<see cref="Dimensions"/>), the name under which the engine stores them; null if this type is no array.
        /// </summary>
        public IReadOnlyList<int?>? ArrayDimensions => this.dimensions;
    }
}
