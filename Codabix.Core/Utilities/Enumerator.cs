/*
 * Steps through the Members list of an Enum<T> in order, exposing each member's Value as Current.
 * The index starts at -1, so the first MoveNext lands on member 0. Before that call, Current is
 * default(T).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorvirix;
using Lorvirix.ComponentModel;

namespace Codabix.Core.Utilities
{
    internal sealed class Enumerator<T> : IEnumerator<T>
        where T : new()
    {
        private T current;
        private Enum<T> enumeration;
        private int index;

        public Enumerator(Enum<T> enumeration)
        {
            Guard.DenyNull(enumeration, nameof(enumeration), false);
            this.enumeration = enumeration;
            this.index = -1;
        }

        public T Current
        {
            get { return this.current; }
        }

        object IEnumerator.Current
        {
            get { return this.current; }
        }

        public Enum<T> Enumeration
        {
            get { return this.enumeration; }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool MoveNext()
        {
            this.index++;

            // With two members, MoveNext returns true (index 0), true (index 1), then false (index
            // 2). Further calls keep raising the index and still return false.
            if (this.index >= this.enumeration.Members.Count)
                return false;

            this.current = this.enumeration.Members[this.index].Value;
            return true;
        }

        public void Reset()
        {
            // Current is not cleared, so it keeps the last value until the next MoveNext.
            this.index = -1;
        }

        protected void Dispose(bool disposing)
        {
        }
    }
}
