using System.Collections.ObjectModel;
using Lorvirix;

namespace Codabix
{
    /// <summary>
    /// Represents a collection of <c><see cref="CodabixNodeIdentifier"/></c> objects that can be referenced through their ID values.
    /// </summary>
    public class CodabixNodeIdentifierCollection : KeyedCollection<object, CodabixNodeIdentifier>
    {
        protected override object GetKeyForItem( CodabixNodeIdentifier item )
        {
            Guard.DenyNull( item, "item" );

            // Only the boxed long Local is the key, so identifiers differing just in Global
            // collide. Lookups must pass a long, because a boxed int never equals a boxed long.
            return item.Local;
        }
    }

}
