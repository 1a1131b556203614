/*
 * Runs callbacks after a per-callback time limit on one background thread. Start creates a
 * semaphore and the thread, AddTimeoutOperation registers entries and wakes the thread, and Stop
 * sets a flag, wakes the thread and waits for it to end. On each wake the thread takes the time
 * slept off every tracked entry, collects the entries that are due, and sets its next wait to the
 * smallest remaining timeout. Collecting and picking the next wait happen under _syncObject. The
 * callbacks themselves run outside the lock. AddTimeoutOperation needs Start to have run first,
 * because it uses the semaphore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Codabix.Threading;
using Codabix.Threading.Utils;

namespace Codabix {
  /// <summary>
  /// Stellt ein 2. Ereignis zur Überwachung eines 1. Ereignisses zur Verfügung, wobei bei Auftreten eines Zeitlimit-Ereignis das 2. Ereignis ausgeführt werden kann.
  /// </summary>
  public partial class CodabixTimeoutManager : ICodabixServiceHost, ICodabixServiceProvider {
    #region Felder

    /// <summary>
    /// Guards _timeoutOperations and _isStopped, which both the public methods and the background
    /// thread touch.
    /// </summary>
    private readonly object _syncObject;

    /// <summary>
    /// Keyed by the callback delegate, so the same delegate can be registered only once at a time;
    /// Dictionary.Add throws ArgumentException on a duplicate.
    /// </summary>
    private readonly Dictionary<Action, TimeoutEntry> _timeoutOperations;

    private readonly Stopwatch _innerTimer;

    #endregion
    #region Ereignisse
    #region Ursprüngliches Ereignis

    private SemaphoreSlim? _semaphore;
    private Thread? _innerThread;
    /// <summary>
    /// Set under the lock by Stop and read by the runner after each wake, which then leaves its
    /// loop.
    /// </summary>
    private bool _isStopped;

    /// <summary>
    /// Erstellt eine neue Instanz von <see cref="CodabixTimeoutManager"/>.
    /// </summary>
    public CodabixTimeoutManager()
        : base() {
      _syncObject = new object();

      _timeoutOperations =
          new Dictionary<Action, TimeoutEntry>();

      _innerTimer = new Stopwatch();
    }

    /// <summary>
    /// Startet den ursprünglichen Zugriff.
    /// </summary>
    public void Start(Action<string>? updateStatusCallback = null) {
      if (_innerThread is not null) {
        throw new InvalidOperationException();
      }

      // The count starts at 0, so the runner blocks until AddTimeoutOperation or Stop releases it.
      _semaphore = new SemaphoreSlim(0);
      // The parameterless overload reads _semaphore when the thread begins, which is after the
      // assignment above.
      _innerThread = CodabixTaskFactory.CreateThread(CleanUpThreadRunner);
      _innerThread.Start();
    }

    /// <summary>
    /// Schließt den ursprünglichen Zugriff.
    /// </summary>
    public void Stop(Action<string>? updateStatusCallback = null) {
      if (_innerThread is null) {
        throw new InvalidOperationException();
      }

      lock (_syncObject) {
        _isStopped = true;
      }

      // Release wakes a runner that may be waiting without limit, so it can see _isStopped; the
      // semaphore is disposed only after Join, once nothing waits on it.
      _semaphore!.Release();
      _innerThread!.Join();
      _semaphore!.Dispose();

      _innerThread = null;
      _semaphore = null;
    }
    #endregion
    #endregion
    #region Methoden

    /// <summary>
    /// Throws a NullReferenceException if Start has not run. Releasing only when the count is 0
    /// keeps the count at most 1, so a burst of adds causes one extra pass, not many.
    /// </summary>
    public void AddTimeoutOperation(Action callback, int timeout) {
      lock (_syncObject) {
        var operation = new TimeoutEntry();
        operation.WithTimeout(timeout);
        _timeoutOperations.Add(callback, operation);

        if (_semaphore!.CurrentCount == 0) {
          _semaphore.Release();
        }
      }
    }

    /// <summary>
    /// An unknown callback is ignored. The runner is not woken, so its current wait runs to its
    /// end.
    /// </summary>
    public void RemoveTimeoutOperation(Action callback) {
      lock (_syncObject) {
        _timeoutOperations.Remove(callback);
      }
    }

    /// <summary>
    /// Hosts no services; the sequence is always empty.
    /// </summary>
    public IEnumerable<T> GetServices<T>() where T : ICodabixService {
      yield break;
    }

    private void CleanUpThreadRunner(SemaphoreSlim semaphore) {
      // A null suspensionTimeout means Wait(-1), which blocks until a release.
      for (int? suspensionTimeout = null; ;) {
        var timestamp = CodabixTimeUtils.GetTimestampTicks(true);

        semaphore.Wait(suspensionTimeout ?? -1);

        // Counts only after a timed wait. Example: a 500 ms wait cut short by an add after 200 ms
        // gives an offset of 200, so a suspended entry with Timeout 500 drops to 300.
        var sleepTimeoutOffset = !suspensionTimeout.HasValue ? 0 : (CodabixTimeUtils.GetTimestampTicks(true) - timestamp) / TimeSpan.TicksPerMillisecond;
        KeyValuePair<Action, TimeoutEntry>[] operations;

        lock (_syncObject) {
          if (_isStopped) break;

          foreach (var operation in _timeoutOperations) {
            if (operation.Value.Suspended) {
              operation.Value.WithTimeout(Math.Max(0, operation.Value.Timeout - sleepTimeoutOffset));
            } else {
              // An entry seen for the first time is only marked, so the offset from a wait that
              // began before it existed is not taken off it.
              operation.Value.Suspend(true);
            }
          }

          // Taken as an array under the lock, so the callbacks below run on a fixed snapshot while
          // other threads change the dictionary.
          operations = _timeoutOperations.Where(pair => pair.Value.ElapsedMilliseconds > pair.Value.Timeout).ToArray();
          var validOperations = _timeoutOperations.Where(pair => pair.Value.Suspended && !pair.Value.Executed);
          if (!validOperations.Any()) {
            suspensionTimeout = null;
          } else {
            // The next wait is the smallest remaining timeout among marked entries not yet
            // executed, e.g. Timeouts 300 and 800 give a 300 ms wait.
            suspensionTimeout = (int)validOperations.Min(pair => pair.Value.Timeout);
          }
        }

        // Runs outside the lock, so a slow callback does not block AddTimeoutOperation or
        // RemoveTimeoutOperation on other threads.
        foreach (var operation in operations) {
          operation.Key();
          operation.Value.MarkExecuted(true);
        }
      }
    }

    private void CleanUpThreadRunner() => CleanUpThreadRunner(_semaphore!);

    #endregion

    private sealed partial class TimeoutEntry {
      private bool _isSuspended;
      private long _timeout;
      private bool _isExecuted;
    }
  }
}
