/*
 * Collection of nodes keyed by the Guid in each node's Identifier.Global, which lookups and
 * duplicate checks use.
 */
namespace Codabix
{
    using System;
    using System.Collections.ObjectModel;
    using Lorvirix;

    public class CodabixGlobalNodeCollection : KeyedCollection<Guid, ICodabixNode>
    {
        protected override Guid GetKeyForItem(ICodabixNode item)
        {
            Guard.DenyNull(item, nameof(item));

            return item.Identifier.Global;
        }
    }
}
