/*
 * Collection of nodes keyed by each node's Identifier.Local number, which lookups and duplicate
 * checks use.
 */
namespace Codabix
{
    using System.Collections.ObjectModel;
    using Lorvirix;

    public class CodabixLocalNodeCollection : KeyedCollection<long, ICodabixNode>
    {
        protected override long GetKeyForItem(ICodabixNode item)
        {
            Guard.DenyNull(item, nameof(item));

            return item.Identifier.Local;
        }
    }
}
