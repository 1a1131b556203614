#nullable disable
namespace Codabix.Host.Service.Windows;

using System;
using System.Diagnostics;

public sealed partial class CodabixWindowsService
  {
    private sealed partial class DelegateCache
    {
      /// <summary>
      /// A configured binding is not required: if it cannot be used, the engine logs it and the server runs on the others.
      /// </summary>
      public (CodabixHttpBinding, bool) SelectBinding(CodabixHttpBinding binding) => (binding, false);

      /// <summary>
      /// The host did not stop in time: end the process, whatever threads are still running.
      /// </summary>
      public void Abandon() => System.Environment.Exit(1);
    }

    private sealed partial class LogTarget
    {
      /// <summary>
      /// Writes an engine log message to the event log.
      /// </summary>
      public void WriteLog(string message, CodabixRuntimeLogCategory category)
      {
        var entryType = category switch
        {
          CodabixRuntimeLogCategory.Error or CodabixRuntimeLogCategory.Critical => EventLogEntryType.Error,
          CodabixRuntimeLogCategory.Warning => EventLogEntryType.Warning,
          _ => EventLogEntryType.Information,
        };

        lock (Owner)
          Log.WriteEntry(message, entryType);
      }
    }
  }
