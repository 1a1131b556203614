using System;
using System.Collections.Generic;
using System.Linq;
using Lorvirix;

namespace Codabix
{
    /// <summary>
    /// Path to address <see cref="ICodabixNode"/> hierarchically defines the identifier path consisting of its
    /// <see cref="ICodabixNode.Identifier"/> properties. Use '/' as separator for its elements.
    /// </summary>
    public partial class CodabixNodePath
    {
        /// <summary>
        /// Separator that is used for <see cref="CodabixNodePath"/> representation in string format.
        /// </summary>
        public const char NodePathSeparator = '/';

        /// <summary>
        /// The relative path of no elements: the entity itself and its hierarchy of child entities (for attached node configurations).
        /// </summary>
        public static readonly CodabixNodePath EntityHierarchy = new(false, Array.Empty<string>());

        private readonly bool _isAbsolute;
        private readonly IReadOnlyList<string> _pathElements;

        /// <summary>
        /// Creates an instance of a <see cref="CodabixNodePath"/>.
        /// </summary>
        /// <param name="isAbsolute">Determines whether the path is absolute or relative.</param>
        /// <param name="pathElements">The elements of the path.</param>
        public CodabixNodePath(bool isAbsolute, IEnumerable<string> pathElements)
        {
            _ = pathElements.DenyNull(nameof(pathElements), true);

            this._isAbsolute = isAbsolute;
            this._pathElements = pathElements.ToList().AsReadOnly();
        }

        /// <summary>
        /// Allows for implicit conversion from an array of <see cref="string"/> to <see cref="CodabixNodePath"/>.
        /// </summary>
        public static implicit operator CodabixNodePath(string[] path) => new(path);

        /// <summary>
        /// Allows for implicit conversion from a <see cref="string"/> to <see cref="CodabixNodePath"/>.
        /// </summary>
        public static implicit operator CodabixNodePath(string path) => new(path);

        /// <summary>
        /// Determines whether the path is absolute or relative.
        /// </summary>
        public bool IsAbsolute
        {
            get { return _isAbsolute; }
        }

        /// <summary>
        /// Gets the path elements in <b>string</b> representation.
        /// </summary>
        public IReadOnlyList<string> PathElements
        {
            get { return _pathElements; }
        }

        /// <summary>
        /// Combines several path objects into new <see cref="CodabixNodePath"/> object.
        /// </summary>
        /// <param name="paths">Paths that are going to be combined. A given list can contain any number of paths, even one.</param>
        /// <returns>The combined path.</returns>
        public static CodabixNodePath Combine(params CodabixNodePath[] paths)
        {
            _ = paths.DenyNull(nameof(paths));

            var pathElements = new List<string>();
            for (var i = 0; i < paths.Length; ++i)
            {
                var path = paths[i];
                if (path is not null)
                    pathElements.AddRange(path.PathElements);
            }
            return new CodabixNodePath(pathElements);
        }

        /// <summary>
        /// Creates a new <see cref="CodabixNodePath"/> object by converting given string into path elements.
        /// </summary>
        /// <param name="path">String path to be converted.</param>
        /// <returns>String array that contains all path elements within path string.</returns>
        private static string[] ConvertToPathElements(string path)
        {
            _ = path.DenyNull(nameof(path));
            return path.Split(NodePathSeparator, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Gets the delta path from this absolute path to specified path.
        /// </summary>
        /// <param name="path">The destination path.</param>
        /// <returns>The delta path when both are absolute paths and the destination is a deeper path element.</returns>
        public CodabixNodePath? GetPathTo(CodabixNodePath path)
        {
            _ = path.DenyNull(nameof(path));

            if (!_isAbsolute || !path._isAbsolute)
                throw new ArgumentException(CodabixCoreResources.YouDidNotSetTheAccessLevelOfCodabixNodePath);

            if (path.PathElements.Count < PathElements.Count)
                return null;

            for (var i = 0; i < PathElements.Count; i++)
                if (PathElements[i] != path.PathElements[i])
                    return null;

            var pathElements = new List<string>(path.PathElements.Count - PathElements.Count);
            for (var i = 0; i < path.PathElements.Count - PathElements.Count; i++)
                pathElements.Add(path.PathElements[i + PathElements.Count]);

            return new CodabixNodePath(false, pathElements);
        }

        /// <summary>
        /// Gets a <see cref="string"/> that represents the path.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents the path.</returns>
        public override string ToString()
        {
            var pathString = _isAbsolute ? NodePathSeparator.ToString() : string.Empty;
            return pathString + String.Join(NodePathSeparator, PathElements);
        }
    }
}
