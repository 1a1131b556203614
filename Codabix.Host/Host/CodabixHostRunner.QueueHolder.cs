#nullable disable
namespace Codabix.Host.Host;

using System;

public partial class CodabixHostRunner
  {
    private sealed partial class QueueHolder
    {
      /// <summary>
      /// The runner thread: runs the scheduled actions one after the other until the action scheduled with
      /// exitAfterAction has run. Each task completes with the outcome of its action; an exception of an action
      /// scheduled with doNotCatchException is not caught (it ends the process, as an unhandled exception).
      /// </summary>
      public void ProcessQueue()
      {
        foreach (var (action, tcs, exitAfterAction, doNotCatchException) in Queue.GetConsumingEnumerable())
        {
          try
          {
            action?.Invoke();
            tcs.SetResult();
          }
          catch (Exception e) when (!doNotCatchException && Lorvirix.ExceptionExtensions.CanCatch(e))
          {
            tcs.SetException(e);
          }

          if (exitAfterAction)
            break;
        }
      }
    }
  }
