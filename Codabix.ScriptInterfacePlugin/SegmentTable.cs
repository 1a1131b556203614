/*
 * Holds a list of segment groups. Each group is a list of SegmentEntry values that pair a
 * generated column with an optional source index, source line, source column and name index. The
 * constructor is private, so instances are only created inside the class.
 */
using System.Collections.Generic;

internal sealed partial class SegmentTable
{
    private readonly List<List<SegmentTable.SegmentEntry>> segments;

    /// <summary>
    /// Starts with no groups; the inner lists are added later.
    /// </summary>
    private SegmentTable()
    {
        this.segments = new List<List<SegmentTable.SegmentEntry>>();
    }

    private sealed class SegmentCounter
    {
        public int Index;
    }

    private partial struct SegmentEntry
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int generatedColumn;

        /// <summary>
        /// The four nullable fields let an entry carry only a generated column, with the others
        /// left null.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int? sourceIndex;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int? sourceLine;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int? sourceColumn;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int? nameIndex;
    }
}
