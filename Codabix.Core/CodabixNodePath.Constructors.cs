using System.Collections.Generic;

namespace Codabix
{
    public partial class CodabixNodePath
    {
        /// <summary>
        /// Creates an instance of a <see cref="CodabixNodePath"/> from its string form: absolute when it starts with '/'.
        /// </summary>
        public CodabixNodePath(string path)
            : this(path.Length > 0 && path[0] == NodePathSeparator, ConvertToPathElements(path))
        {
        }

        /// <summary>
        /// Creates a relative <see cref="CodabixNodePath"/> of the given elements.
        /// </summary>
        public CodabixNodePath(params string[] pathElements)
            : this(false, pathElements)
        {
        }

        /// <summary>
        /// Creates a relative <see cref="CodabixNodePath"/> of the given elements.
        /// </summary>
        public CodabixNodePath(IEnumerable<string> pathElements)
            : this(false, pathElements)
        {
        }
    }
}
