/*
 * A keyed list of a method's parameters, looked up by parameter name. Every insert, replace,
 * remove or clear also updates each affected parameter's Method, so a parameter points to the
 * method whose collection holds it. Each base operation runs before Method is set, so the Contains
 * checks in CodabixEntityObjectParameter's setter find the list already changed and do not call
 * back into it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Lorvirix;

namespace Codabix.EntityModel
{
    public class CodabixEntityParameterCollection: KeyedCollection<string, ICodabixEntityParameter>
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixEntityMethodMember method;

        #endregion

        #region Constructors

        public CodabixEntityParameterCollection(ICodabixEntityMethodMember method)
        {
            Guard.DenyNull(method, nameof(method));

            this.method = method;
        }

        #endregion

        #region Methods

        protected override void ClearItems()
        {
            // The items are copied before the base clear empties the list, so each former
            // parameter can still be detached afterwards.
            var parameters = new ICodabixEntityParameter[Count];

            Items.CopyTo(parameters, 0);

            base.ClearItems();

            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i].Method = null;
            }
        }

        protected override string GetKeyForItem(ICodabixEntityParameter item)
        {
            // Null items are rejected here; as in any KeyedCollection, a second parameter with an
            // existing name is rejected too.
            Guard.DenyNull(item, nameof(item));

            return item.Name;
        }

        protected override void InsertItem(int index, ICodabixEntityParameter item)
        {
            base.InsertItem(index, item);

            // If the item was in another method's collection, its Method setter removes it from
            // there.
            item.Method = method;
        }

        protected override void RemoveItem(int index)
        {
            var parameter = Items[index];
            base.RemoveItem(index);
            parameter.Method = null;
        }

        protected override void SetItem(int index, ICodabixEntityParameter item)
        {
            var parameter = Items[index];
            base.SetItem(index, item);
            // The replaced parameter is detached before the new one is attached; both are already
            // updated in the list.
            parameter.Method = null;
            item.Method = method;
        }

        #endregion
    }
}
