/*
 * Holds a node store, a stopwatch started at construction, a last-ticks value, a limited flag and
 * a lock object.
 */
using System.Diagnostics;

internal sealed class RateLimiter {
    private readonly NodeStore _nodeStore;
    private long _lastTicks;
    private bool _isLimited;
    private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
    private readonly object _syncRoot = new object();

    public RateLimiter(NodeStore nodeStore) {
        this._nodeStore = nodeStore;
    }
}
