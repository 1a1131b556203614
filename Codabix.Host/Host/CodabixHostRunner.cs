/*
 * Queues actions, each paired with a TaskCompletionSource whose Task goes back to the caller, onto
 * a BlockingCollection handed to a dedicated thread running QueueHolder.ProcessQueue. Start
 * creates the queue and thread, ScheduleAction adds entries under the lock, and Join waits for the
 * thread before disposing the queue. Once an entry flagged exitAfterAction is scheduled, every
 * later ScheduleAction call throws until a new Start.
 */
#nullable disable
namespace Codabix.Host.Host;

using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

public partial class CodabixHostRunner
  {
    private readonly object @lock = new object();

    /// <summary>
    /// The thread and the queue are created by Start and cleared by Join. A null actionQueue means
    /// the runner is not started.
    /// </summary>
    private Thread thread;
    private BlockingCollection<(Action action, TaskCompletionSource tcs, bool exitAfterAction, bool doNotCatchException)> actionQueue;
    private bool lastAction;

    public CodabixHostRunner() {
    }

    public void Start()
    {
      var holder = new QueueHolder();
      // Start refuses to run twice. A second Start throws until Join has set actionQueue back to
      // null.
      if(this.actionQueue!=null)
        throw new InvalidOperationException();
      holder.Queue = new BlockingCollection<(Action action, TaskCompletionSource tcs, bool exitAfterAction, bool doNotCatchException)>();
      lock(@lock)
      {
        lastAction = false;
        this.actionQueue = holder.Queue;
      }
      thread = new Thread(holder.ProcessQueue);
      thread.Start();
    }

    public void Join()
    {
      // Join blocks on the thread before it disposes the queue, so the queue is still alive while
      // the thread is running.
      if(actionQueue==null)
        throw new InvalidOperationException();
      thread.Join();
      thread = null;
      actionQueue.Dispose();
      actionQueue = null;
    }

    public Task ScheduleAction(Action action, bool exitAfterAction = false, bool doNotCatchException = false)
    {
      lock(@lock)
      {
        if(actionQueue==null)
          throw new InvalidOperationException();
        // The check and the Add both happen under the same lock, so no entry can be queued behind
        // an exit entry.
        if(lastAction)
          throw new InvalidOperationException(
            StringLookup.gm(1584816745));
        if(exitAfterAction)
          lastAction = true;
        var tcs = new TaskCompletionSource();
        actionQueue.Add((action, tcs, exitAfterAction, doNotCatchException));
        return tcs.Task;
      }
    }

    private sealed partial class QueueHolder
    {
      public BlockingCollection<(Action action, TaskCompletionSource tcs, bool exitAfterAction, bool doNotCatchException)> Queue;
    }
  }
