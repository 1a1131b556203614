/*
 * Holds a non-empty list of character intervals, each a low and high bound, and starts with an
 * empty list of tagged symbols.
 */
using Lorvirix;

internal sealed class CharRangeMatcher {
    private readonly IReadOnlyList<(char low, char high)> _intervals;
    private List<(int tag, char symbol)> _sortedSymbols;

    public CharRangeMatcher(IReadOnlyList<(char low, char high)> intervals) {
        Guard.DenyNull(intervals, nameof(intervals), false);

        // An empty list is rejected, so the stored intervals always hold at least one entry.
        if (intervals.Count == 0) {
            throw new ArgumentException("Intervals must not be empty.");
        }

        this._intervals = intervals;
        this._sortedSymbols = [];
    }
}
