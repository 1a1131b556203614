/*
 * Bundles what one node write needs, and defines the exception used to report failures across
 * several writes. CodabixWriteNodeValueTuple carries the target node, the new value, an optional
 * source object and separate options for the actual value and the history value.
 * CodabixWriteNodeValueException collects Entry objects, each pairing an integer index with the
 * exception raised for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lorvirix;

namespace Codabix
{
    public class CodabixWriteNodeValueException : Exception
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyList<Entry> entries;
        public CodabixWriteNodeValueException(string message, List<Entry> entries) : base(message)
        {
            Guard.DenyNull(entries, nameof(entries), false);
            // OrderBy sorts entries by Index ascending and keeps the input order for equal
            // indexes. ToList makes a separate list, so later changes to the caller's list do not
            // reach Entries. For example, entries with indexes 4, 1, 3 are exposed as 1, 3, 4.
            this.entries = entries.OrderBy(entry => entry.Index).ToList();
        }
        public IReadOnlyList<Entry> Entries { get => this.entries; }
        public class Entry
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly int index;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Exception exception;
            public Entry(int index, Exception exception)
            {
                this.index = index;
                this.exception = exception;
            }
            public int Index { get => this.index; }
            public Exception Exception { get => this.exception; }
        }
    }

    public readonly struct CodabixWriteNodeValueTuple
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixNode node;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixNodeValue value;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object? source;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixWriteNodeValueOption actualValueWriteOption;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixWriteNodeValueOption historyValueWriteOption;
        /// <summary>
        /// Both option parameters default to CodabixWriteNodeValueOption.Default and source
        /// defaults to null. default(CodabixWriteNodeValueTuple) skips this constructor, which
        /// leaves Node and Value null despite the checks here.
        /// </summary>
        public CodabixWriteNodeValueTuple(ICodabixNode node, CodabixNodeValue value, object? source = default(object?), CodabixWriteNodeValueOption actualValueWriteOption = CodabixWriteNodeValueOption.Default, CodabixWriteNodeValueOption historyValueWriteOption = CodabixWriteNodeValueOption.Default)
        {
            Guard.DenyNull(node, nameof(node), false);
            Guard.DenyNull(value, nameof(value), false);
            this.node = node;
            this.value = value;
            this.source = source;
            this.actualValueWriteOption = actualValueWriteOption;
            this.historyValueWriteOption = historyValueWriteOption;
        }
        public ICodabixNode Node { get => this.node; }
        public CodabixNodeValue Value { get => this.value; }
        public object? Source { get => this.source; }
        public CodabixWriteNodeValueOption ActualValueWriteOption { get => this.actualValueWriteOption; }
        public CodabixWriteNodeValueOption HistoryValueWriteOption { get => this.historyValueWriteOption; }
    }
}
