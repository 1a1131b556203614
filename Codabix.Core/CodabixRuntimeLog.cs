/*
 * Sends log messages to a shared list of ICodabixRuntimeLogListener instances, and each listener
 * decides per category whether it takes a message. The static constructor also registers a
 * listener with System.Diagnostics.Trace. As a result, Trace output reaches the same listeners as
 * Debug entries prefixed with "Trace: ".
 */
using System.Diagnostics;

namespace Codabix;

public static class CodabixRuntimeLog
{
    #region Fields

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly object lockObject;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly List<ICodabixRuntimeLogListener> listeners;

    #endregion

    #region Constructors

    static CodabixRuntimeLog()
    {
        lockObject = new object();
        listeners = new List<ICodabixRuntimeLogListener>();

        Trace.Listeners.Add(new TraceListenerImpl());
    }

    #endregion

    #region Methods

    public static void AddLogListener(ICodabixRuntimeLogListener logListener)
    {
        // Log calls listeners while holding this lock. A listener that adds or removes listeners
        // from inside its callback would change the list during enumeration, and this check turns
        // that into an InvalidOperationException.
        if(Monitor.IsEntered(lockObject))
            throw new InvalidOperationException();

        lock(lockObject)
        {
            listeners.Add(logListener);
        }
    }

    public static void RemoveLogListener(ICodabixRuntimeLogListener logListener)
    {
        if(Monitor.IsEntered(lockObject))
            throw new InvalidOperationException();

        lock(lockObject)
        {
            listeners.Remove(logListener);
        }
    }

    public static void Log(string message, CodabixRuntimeLogCategory category = CodabixRuntimeLogCategory.Info, DateTime? logDate = default)
    {
        // The timestamp is taken once, before locking, so every listener gets the same value.
        logDate ??= DateTime.UtcNow;

        lock(lockObject)
        {
            foreach(var listener in listeners)
            {
                if(listener.CanLog(category))
                    listener.Log(message, category, (DateTime)logDate);
            }
        }
    }

    public static void LogDebug(string message)
    {
        Log(message, category: CodabixRuntimeLogCategory.Debug);
    }

    public static void LogInfo(string message)
    {
        Log(message, category: CodabixRuntimeLogCategory.Info);
    }

    public static void LogWarning(string message)
    {
        Log(message, category: CodabixRuntimeLogCategory.Warning);
    }

    public static void LogError(string message)
    {
        Log(message, category: CodabixRuntimeLogCategory.Error);
    }

    public static bool IsLogging(CodabixRuntimeLogCategory category)
    {
        lock(lockObject)
        {
            // True when at least one listener accepts the category, and false when no listeners
            // are registered.
            return listeners.Any(l => l.CanLog(category));
        }
    }

    public static bool IsDebugLogging()
    {
        return IsLogging(CodabixRuntimeLogCategory.Debug);
    }

    #endregion

    #region Types

    private sealed class TraceListenerImpl : TraceListener
    {
        /// <summary>
        /// Write is handled like WriteLine, so each partial Trace.Write piece becomes its own Debug
        /// entry.
        /// </summary>
        public override void Write(string? message)
        {
            WriteLine(message);
        }

        public override void WriteLine(string? message)
        {
            LogDebug("Trace: " + message);
        }
    }

    #endregion
}
