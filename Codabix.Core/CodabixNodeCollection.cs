using System.Collections.ObjectModel;
using Lorvirix;

namespace Codabix
{

    /// <summary>
    /// Represents a collection of <c><see cref="ICodabixNode"/></c> objects, providing keyed access using <c><see cref="CodabixNodeIdentifier"/></c> values.
    /// </summary>
    public class CodabixNodeCollection : KeyedCollection<CodabixNodeIdentifier, ICodabixNode>
    {
        /// <summary>
        /// Keys compare by value through Identifier.Equals, so two nodes with equal identifiers
        /// count as duplicates.
        /// </summary>
        protected override CodabixNodeIdentifier GetKeyForItem( ICodabixNode item )
        {
            Guard.DenyNull( item, "item" );

            return item.Identifier;
        }
    }

}
