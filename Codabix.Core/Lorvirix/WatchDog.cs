/*
 * Runs a pulse callback on the thread pool each time Interval milliseconds pass without a signal.
 * Start creates a semaphore with count zero and a loop that waits on it. A timed-out wait runs the
 * pulse, and a signal either restarts the wait (Reset) or ends the loop once _isCanceled is set
 * (StopAsync). StopAsync then awaits the loop, disposes the semaphore and clears the state under
 * _sync, so Start can be called again. Dispose and DisposeAsync both stop the loop.
 */
using System.Diagnostics;

namespace Lorvirix;

/// <summary>
/// Represents a watchdog that executes a pulse action after each elapsed interval.
/// </summary>
public class WatchDog : IDisposable, IAsyncDisposable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object _sync = new();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Func<Task> _pulse;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private volatile bool _isCanceled;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Task? _task;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SemaphoreSlim? _trigger;

    /// <summary>
    /// Holds Task.CompletedTask while stopped, so stopping before Start returns at once. Start sets
    /// it to null, and StopAsync stores the running stop here so concurrent calls share it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Task? _stopTask = Task.CompletedTask;

    /// <summary>
    /// One minute. RunAsync reads it at every wait, so a change applies from the next wait on.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _interval = 60_000;


    /// <summary>
    /// Initializes a new instance of the <see cref="WatchDog" /> class.
    /// </summary>
    /// <param name="pulse">The action to be executed as a pulse.</param>
    public WatchDog(Func<Task> pulse)
    {
        _pulse = pulse;
    }


    public int Interval
    {
        get => _interval;
        set => _interval = value;
    }

    public bool IsStarted
    {
        get
        {
            lock (_sync)
            {
                return _task is not null;
            }
        }
    }


    #region WatchDog

    public void Start()
    {
        lock (_sync)
        {
            if (_task is not null)
            {
                throw new InvalidOperationException("Watchdog is already running.");
            }

            // A fresh semaphore for each run is handed to RunAsync, so the loop keeps its own
            // instance even after StopAsync clears the field.
            var trigger = _trigger = new SemaphoreSlim(0);
            _task = Task.Run(() => RunAsync(trigger));

            _stopTask = null;
        }
    }

    public void Stop()
    {
        StopAsync()
            .GetAwaiter()
            .GetResult();
    }

    public Task StopAsync()
    {
        lock (_sync)
        {
            if (_stopTask is not null)
            {
                return _stopTask;
            }

            return _stopTask = DoStopAsync();

            async Task DoStopAsync()
            {
                _isCanceled = true;

                // Releasing only at count zero keeps at most one pending signal; the loop's wait
                // then returns true and sees _isCanceled.
                if (_trigger!.CurrentCount == 0)
                {
                    _trigger.Release();
                }

                try
                {
                    // If the loop ended with an exception, this rethrows it to Stop or StopAsync,
                    // and the finally block still releases the state.
                    await _task!
                        .ConfigureAwait(false);
                }
                finally
                {
                    _trigger!.Dispose();

                    // Clearing under the lock lets Start run again; _stopTask keeps the finished
                    // task for later StopAsync calls.
                    lock (_sync)
                    {
                        _trigger = null;
                        _task = null;
                        _isCanceled = false;
                    }
                }
            }
        }
    }

    public void Reset()
    {
        lock (_sync)
        {
            if (_task is null)
            {
                throw new InvalidOperationException("Watchdog is not running.");
            }

            // The signal wakes the loop with _isCanceled false, so it restarts the wait and the
            // next pulse comes a full Interval later. With 60000 and a reset after 50 seconds, the
            // pulse comes at 110 seconds.
            if (_trigger!.CurrentCount == 0)
            {
                // Release the handle immediately
                _trigger.Release();
            }
        }
    }

    private async Task RunAsync(SemaphoreSlim trigger)
    {
        while (true)
        {
            // True if signaled, false when the interval elapsed.
            var completed = await trigger.WaitAsync(_interval)
                .ConfigureAwait(false);

            if (completed)
            {
                if (_isCanceled)
                {
                    break;
                }

                continue;
            }

            // Pulse errors for which CanCatch returns true are dropped and the loop goes on; any
            // other error ends the loop and surfaces when StopAsync awaits it.
            try
            {
                await _pulse()
                    .ConfigureAwait(false);
            }
            catch (Exception e) when (e.CanCatch())
            {
                continue;
            }
        }
    }

    #endregion


    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore()
            .ConfigureAwait(false);

        Dispose(false);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose(false) is reached from DisposeAsync, which has already stopped the loop, so only
    /// Dispose(true) stops it here.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            Stop();
        }
    }

    protected virtual ValueTask DisposeAsyncCore()
    {
        return new ValueTask(StopAsync());
    }
}
