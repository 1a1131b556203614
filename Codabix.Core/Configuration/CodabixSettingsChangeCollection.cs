/*
 * Holds settings changes keyed by their Guid, so at most one change per item can be stored; adding
 * a second change for the same Guid throws ArgumentException.
 */
using System;
using System.Collections.ObjectModel;

namespace Codabix.Configuration
{
    public class CodabixSettingsChangeCollection : KeyedCollection<Guid, CodabixSettingsChange>
    {
        /// <summary>
        /// Returns false for an unknown Guid; otherwise it reports whether the stored change has
        /// this one type. The two sibling methods work the same way.
        /// </summary>
        public bool ContainsCreated(Guid identifier)
        {
            if (Contains(identifier))
            {
                return this[identifier].IsCreated;
            }
            return false;
        }

        public bool ContainsDeleted(Guid identifier)
        {
            if (Contains(identifier))
            {
                return this[identifier].IsDeleted;
            }
            return false;
        }

        public bool ContainsUpdated(Guid identifier)
        {
            if (Contains(identifier))
            {
                return this[identifier].IsUpdated;
            }
            return false;
        }

        protected override Guid GetKeyForItem(CodabixSettingsChange item)
        {
            Lorvirix.Guard.DenyNull(item, nameof(item));
            return item.Identifier;
        }
    }
}
