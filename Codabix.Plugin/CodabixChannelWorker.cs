/*
 * Runs a device channel on its own worker thread. Codabix calls on a node reader and writer
 * adapter become WorkItems in a locked queue, and a semaphore wakes the thread. Start registers
 * the adapters on every non-folder variable node and starts the thread. Each pass drains the
 * queue, polls due subscriptions, writes to the device, serves read requests, updates the
 * subscription table and runs custom items. Results go back into Codabix under the entity write
 * lock, filtered through per-node caches. PrepareStop must come before Stop, because the loop only
 * leaves normally once it finds the queued Stop item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections.Specialized;
using Codabix.Collections.Specialized;
using Codabix.EntityModel;
using Codabix.Threading;
using Codabix.Threading.Utils;
using System.Threading.Tasks;
using Lorvirix;

namespace Codabix.Plugin
{
  /// <summary>
  /// Base class for all Codabix channel worker.
  /// Most works that require polling can derived from this class.
  /// <br/>
  /// There are two ways to trigger execution of the worker by QueueCustomWorkerItem, which calls HandleCustomWorkerItem, or ReadValuesFromDevice which is called by the framework when a value MUST be read.
  /// <br/>
  /// Please note that all code in InitializeWorker, CloseConnection and HandleCustomWorkerItem is executed in a dedicated worker thread,
  /// all other functions are not. Therefore be carefull when interacting with the Codabix.NET Framework in these functions 
  /// (specially calling WriteNodeValues can lead into dead locks!) 
  /// </summary>
  public abstract partial class CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection>
    where TVariableCollection : CodabixBasicModuleVariableCollection<TVariable>
    where TVariable : CodabixBasicModuleVariable<TVariable>
  {
    /// <summary>
    /// Wires up the adapters, queue and semaphore, and creates the worker thread without starting
    /// it; Start starts it.
    /// </summary>
    protected CodabixBasicChannelWorker(string className, ICodabixBasicChannel<TVariableCollection, TVariable> channel)
    {
      // A channel whose binding has no entity service is rejected with ArgumentException, since
      // every later lock and write goes through it.
      bindingService = channel.Binding.Service ?? throw new ArgumentException();
      logPrefix = StringResources.em(-130866910) + className + StringResources.em(-130866886);

      this.channel = channel;
      nodeReader = new NodeReaderAdapter(this);
      nodeWriter = new NodeWriterAdapter(this);

      workItems = new List<WorkItem>();
      // Starts at zero so the worker blocks until AddCustomWorkerItem releases it or its wait
      // times out.
      workSignal = new SemaphoreSlim(0);

      workerThread = CodabixTaskFactory.CreateThread(WorkerThreadEntry);
    }

    /// <summary>
    /// Milliseconds between connection checks, and also the longest wait of the worker loop when no
    /// subscription is due sooner.
    /// </summary>
    protected virtual int ConnectionCheckInterval => 5000;
    /// <summary>
    /// When true, consecutive write jobs with equal tags are sent to the device as one combined
    /// write.
    /// </summary>
    protected virtual bool CanMergeWriteJobs => false;
    /// <summary>
    /// When true, the status and timestamp of the written value are kept on write-back; otherwise
    /// the device status and the current UTC time are used.
    /// </summary>
    protected virtual bool CanHandleStatusAndTimestamp => false;

    protected ICodabixEntityService EntityService => bindingService;
    protected ICodabixBasicChannel<TVariableCollection, TVariable> Channel => channel;

    /// <summary>
    /// Queue a custom worker item, that will be handled in HandleCustomWorkerItem
    /// </summary>
    public bool QueueCustomWorkerItem(object workerItem)
    {
      // The same lock guards isStopping, so no item can slip in between PrepareStop queueing Stop
      // and setting the flag.
      lock (workItems) {
        // Returns false instead of queueing once PrepareStop has run, so the caller can tell that
        // the item will never be handled.
        if (isStopping) return false;

        WorkItem item = new WorkItem(CustomWorkerItemType.QueueCustomWorkerItem);
        item.SetPayload(workerItem);
        AddCustomWorkerItem(item);
        return true;
      }
    }

    public void Start()
    {
      // Everything runs under the entity write lock, so variables cannot be added or removed
      // between the initial registration and the event subscription.
      using (var nodeLock = bindingService.LockWrite()) {
        // The result gates the adapters: when false, reads complete at once, subscriptions are
        // ignored and the writer claims no nodes.
        isReadWriteEnabled = CanProcessReadsAndWrites(nodeLock);
        nodeName = channel.Name;

        // nodeCaches doubles as the lock for all cache reads and writes, which the worker thread
        // and the write-completed handler also take.
        lock (nodeCaches) {
          ConnectNodes(channel.Variables);
        }

        channel.Variables.CollectionChangedRecursive += Variables_CollectionChangedRecursive;
        channel.Variables.PropertyChangedRecursive += Variables_PropertyChangedRecursive;

        // Started last, so the thread never sees a half-registered channel.
        workerThread.Start();
      }
    }

    public void PrepareStop()
    {
      // Registrations are undone under the write lock, as in Start. Each node cache keeps the
      // node's current value as its last value, so later results from the still-running thread are
      // written only if that value stays unchanged.
      using (bindingService.LockWrite()) {
        channel.Variables.CollectionChangedRecursive -= Variables_CollectionChangedRecursive;
        channel.Variables.PropertyChangedRecursive -= Variables_PropertyChangedRecursive;

        lock (nodeCaches) {
          DisconnectNodes(channel.Variables);
        }
      }

      lock (workItems) {
        // Stop is queued before isStopping is set. Once the flag is set, AddCustomWorkerItem
        // completes further items instead of queueing them, so Stop is the last queued item.
        AddCustomWorkerItem(new WorkItem(CustomWorkerItemType.Stop));
        isStopping = true;
      }
    }

    public void Stop()
    {
      // Blocks until the worker loop has processed the Stop item from PrepareStop and closed its
      // connection; without PrepareStop this join does not return unless the loop ends by an
      // exception.
      workerThread.Join();

      // Disposed only after the join, because the worker thread waits on this semaphore until it
      // exits.
      workSignal.Dispose();

      nodeCaches.Clear();
    }

    /// <summary>
    /// This function can be used to check whether special actions are required based on the current
    /// node write lock state.
    /// It is executed during Start.
    /// </summary>
    protected virtual bool CanProcessReadsAndWrites(ICodabixNodeLock nodeLock) => true;

    /// <summary>
    /// Called when the worker registers to a codabix node.
    /// </summary>
    protected virtual void RegisterVariable(TVariable variable)
    {
    }

    /// <summary>
    /// Called when the worker unregisters to a codabix node.
    /// </summary>
    protected virtual void UnregisterVariable(TVariable variable)
    {
    }

    /// <summary>
    /// This function is called in a worker thread immediately after the thread is started
    /// to intialize any connections or special resources you need.
    /// </summary>
    /// <param name="state">Initialize ConnectionState Tag with you custom tag. It will be passed as parameter in all other thread based functions.</param>
    protected virtual void InitializeWorker(ConnectionState state)
    {
    }

    /// <summary>
    /// Do custom worker work that was queued by QueueCustomWorkerItem.
    /// </summary>
    protected virtual void HandleCustomWorkerItem(ConnectionState connectionState, object item)
    {
    }

    /// <summary>
    /// Compare two codabix value to decide whether a bad value should be written anyway.
    /// By default the Value in the NodeValue is compared.
    /// </summary>
    protected virtual bool SubscriptionNodeValueEquals(CodabixNodeValue currentValue, CodabixNodeValue previousValue)
    {
      // Used by WriteErrorNodeValuesToCodabi to skip rewriting a bad value equal to the one passed
      // in for a subscription node.
      return CodabixNodeValue.AreNodeValuesEqual(currentValue, previousValue);
    }

    /// <summary>
    /// Output log text to the runtime logger
    /// </summary>
    protected void Log(string text, CodabixRuntimeLogCategory category = CodabixRuntimeLogCategory.Info)
    {
      // The message is the constructor's class prefix, the channel name captured in Start, and the
      // text.
      CodabixRuntimeLog.Log($"{logPrefix}{StringResources.em(-130866863)}{nodeName}{StringResources.em(-130866842)}{text}", category);
    }

    /// <summary>
    /// When a node needs special treatment (like being handled by another node manager/plugin), the path tag can be returned here.
    /// </summary>
    protected virtual object? GetNodePathTag(ICodabixNode node)
    {
      return null;
    }

    /// <summary>
    /// Additional handling before Read/Write is done. For example switch between system modes for plugin handling.
    /// </summary>
    protected virtual void HandleBeforeNodeReaderWriterAction()
    {
    }

    /// <summary>
    /// When the node reader or writer begin a actions, this function can is called to specifiy a custom value.
    /// </summary>
    protected virtual object? GetReadWriteNodeActionTag()
    {
      return null;
    }

    /// <summary>
    /// Write value read from device to codabix. Handles locking.
    /// </summary>
    /// <param name="codabixValueTuples">List of read values</param>
    protected void WriteReadValuesToCodabix(IReadOnlyList<CodabixWriteNodeValueTuple> codabixValueTuples)
    {
      // Filtering and writing share one write lock, so cache bookkeeping and the node write cannot
      // interleave with registration changes.
      using (var nodeLock = bindingService.LockWrite()) {
        // Drops values for nodes that are no longer registered and whose value has changed since,
        // and records the kept values as current cache values.
        codabixValueTuples = FilterNodeValuesBeforeWrite(codabixValueTuples);

        try {
          WriteCodabixValues(codabixValueTuples, bindingService.NodeService, nodeLock);
        }
        catch (Exception ex) when (ex.CanCatch()) {
          HandleCodabixWriteException(codabixValueTuples, bindingService.NodeService, nodeLock, ex);
        }
      }
    }

    /// <summary>
    /// Handle a codabix write exception and do write work.
    /// </summary>
    protected void HandleCodabixWriteException(IReadOnlyList<CodabixWriteNodeValueTuple> codabixValueTuples, ICodabixNodeService nodeService, ICodabixNodeLock nodeLock, Exception exception)
    {
      // Only per-entry write failures are retried; any other exception is logged as a warning and
      // nothing is written.
      if (exception is CodabixWriteNodeValueException writeException) {
        // Replace conflicting entries with a bad value
        var newCodabixValueTuples = new List<CodabixWriteNodeValueTuple>(codabixValueTuples);
        foreach (var entry in writeException.Entries) {
          var writeValueTuple = codabixValueTuples[entry.Index];
          // The failing value becomes a Bad status with a null value and the entry's exception
          // message, keeping the original source and write options.
          newCodabixValueTuples[entry.Index] = new CodabixWriteNodeValueTuple(writeValueTuple.Node, new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, entry.Exception.Message)), writeValueTuple.Source, writeValueTuple.ActualValueWriteOption, writeValueTuple.HistoryValueWriteOption);
        }

        // Second attempt with the bad values in place of the failing ones.
        try {
          WriteCodabixValues(newCodabixValueTuples, nodeService, nodeLock);
        }
        catch (CodabixWriteNodeValueException ex) {
          // Remove conflicting entries
          newCodabixValueTuples.Clear();

          // k walks ex.Entries in step with i, which expects the entries in ascending Index order.
          // Example: four tuples with failures at 1 and 3 give a third attempt with the original
          // tuples 0 and 2, and a warning for each of 1 and 3.
          var k = 0;
          for (int i = 0; i < codabixValueTuples.Count; i++) {
            while (k < ex.Entries.Count && ex.Entries[k].Index < i) k++;
            if (k < ex.Entries.Count && ex.Entries[k].Index == i) {
              Log($"Error while writing to codabix of node '{codabixValueTuples[i].Node}': " + ex.Entries[k].Exception.Message, CodabixRuntimeLogCategory.Warning);
            }
            else {
              // Adds the original tuple, not the bad-value one, for every index the second
              // exception did not name.
              newCodabixValueTuples.Add(codabixValueTuples[i]);
            }
          }

          // Last attempt; any catchable failure here is only logged, so the values in this batch
          // are lost.
          try {
            WriteCodabixValues(newCodabixValueTuples, nodeService, nodeLock);
          }
          catch (Exception retryException) when (retryException.CanCatch()) {
            Log("Exception while writing to codabix: " + retryException.Message, CodabixRuntimeLogCategory.Warning);
          }
        }
      }
      else {
        Log("Exception while writing to codabix: " + exception.Message, CodabixRuntimeLogCategory.Warning);
      }
    }

    /// <summary>
    /// A queue entry whose fields are read according to Kind: payload holds node items, write items
    /// or a custom object, and completion holds either a plain Action or a status callback.
    /// </summary>
    private struct WorkItem
    {
      public WorkItem(CustomWorkerItemType kind)
      {
        this.kind = kind;
        payload = null;
        completion = null;
        subscriptionOptions = null;
        tag = null;
      }

      public CustomWorkerItemType Kind => kind;

      public IReadOnlyList<(ICodabixNode Node, object? DevicePath, object? PathTag, CodabixType NodeType)>? NodeItems {
        // The typed views use 'as', so reading the view for the wrong kind returns null instead of
        // throwing.
        get => payload as IReadOnlyList<(ICodabixNode Node, object? DevicePath, object? PathTag, CodabixType NodeType)>;
        set => payload = value;
      }

      public IReadOnlyList<(ICodabixNode Node, object? DevicePath, object? PathTag, CodabixNodeValue Value, object? Source)>? WriteItems {
        get => payload as IReadOnlyList<(ICodabixNode Node, object? DevicePath, object? PathTag, CodabixNodeValue Value, object? Source)>;
        set => payload = value;
      }

      public Action? GetCompletion() => completion as Action;

      public void SetCompletion(Action? value) => completion = value;

      /// <summary>
      /// Shares the completion field with GetCompletion, so an item has a completion or a status
      /// callback but not both.
      /// </summary>
      public Action<IReadOnlyList<CodabixNodeValueStatus?>>? GetStatusCallback() => completion as Action<IReadOnlyList<CodabixNodeValueStatus?>>;

      public void SetStatusCallback(Action<IReadOnlyList<CodabixNodeValueStatus?>>? value) => completion = value;

      public IReadOnlyList<(int? PublishingInterval, bool SupportsInitialValues)>? SubscriptionSettings {
        get => subscriptionOptions;
        set => subscriptionOptions = value;
      }

      public object? GetTag() => tag;

      public void SetTag(object? value) => tag = value;

      public object? GetPayload() => payload;

      public void SetPayload(object? value) => payload = value;

      private readonly CustomWorkerItemType kind;

      private object? payload;
      private Delegate? completion;
      private IReadOnlyList<(int? PublishingInterval, bool SupportsInitialValues)>? subscriptionOptions;
      private object? tag;
    }

    /// <summary>
    /// Wakes the worker for a new item, or completes the item at once once stopping so that
    /// awaiting callers are not left pending.
    /// </summary>
    private void AddCustomWorkerItem(WorkItem item)
    {
      lock (workItems) {
        if (isStopping) {
          item.GetCompletion()?.Invoke();
          item.GetStatusCallback()?.Invoke(null!);
          return;
        }

        workItems.Add(item);

        // Releases only from zero, so the count stays at most 1: several adds before a wake cause
        // a single wake that drains the whole list.
        if (workSignal.CurrentCount == 0) {
          workSignal.Release();
        }
      }
    }

    /// <summary>
    /// Body of the worker thread. It initializes, then loops: wait for a signal or the next due
    /// time, run the connection check, and handle the drained items and due subscriptions in a
    /// fixed order. CloseConnection runs in the finally block whether the loop ends by Stop or by
    /// an exception.
    /// </summary>
    private void WorkerThreadEntry()
    {
      var connectionState = new ConnectionState();
      // Subscribed node to its polling state. It is touched only on this thread, so it needs no
      // lock.
      var connectionChannelMapping = new Dictionary<ICodabixNode, NodeSubscription>();

      InitializeWorker(connectionState);

      UpdateChannelStatus(0, "Started");

      try {
        var connectionInterval = ConnectionCheckInterval;
        CheckConnectionAndUpdateStatus(connectionState, true);
        // Millisecond timestamp of the last wake, used both to shorten the next wait and to tick
        // down countdowns.
        var lastExecutionTime = CodabixTimeUtils.GetTimestampTicks(true) / TimeSpan.TicksPerMillisecond;
        while (true) {
          var result = new CustomWorkerQuery();

          int queryInterval = ConnectionCheckInterval;
          bool timeout = false;
          // With subscriptions, the wait ends at the earliest countdown, and timeout forces the
          // batch to be processed even when nothing was queued.
          if (connectionChannelMapping.Count > 0) {
            queryInterval = Math.Min(queryInterval, Math.Max(0, connectionChannelMapping.Min(v => v.Value.GetCountdown())));
            timeout = true;
          }

          // Subtracts the time already spent since the last wake, clamped at 0. Example:
          // queryInterval 500 and 200 ms elapsed give a 300 ms wait. An interval of -1 waits
          // without limit.
          var signaled = workSignal.Wait(queryInterval == -1 ? -1 : (int)Math.Max(0, queryInterval - ((CodabixTimeUtils.GetTimestampTicks(true) / TimeSpan.TicksPerMillisecond) - lastExecutionTime)));

          var now = CodabixTimeUtils.GetTimestampTicks(true) / TimeSpan.TicksPerMillisecond;
          var delta = now - lastExecutionTime;
          lastExecutionTime = now;

          // Counts the connection timer down by real elapsed time. Example: 5000 and a wake after
          // 1200 ms leave 3800; reaching 0 reloads it and asks for a real check.
          connectionInterval = (int)Math.Max(0, connectionInterval - delta);
          var executeConnectionCheck = false;
          if (connectionInterval == 0) {
            connectionInterval = ConnectionCheckInterval;
            executeConnectionCheck = true;
          }

          CheckConnectionAndUpdateStatus(connectionState, executeConnectionCheck);

          // A non-short-circuit OR of two flags; either one means there may be work this pass.
          if (signaled | timeout) {
            List<WorkItem> pendingItems;
            if (signaled) {
              // Takes the whole queue under the lock and clears it, so producers are blocked only
              // for the copy and not for device I/O.
              lock (workItems) {
                pendingItems = new List<WorkItem>(workItems.Count);
                foreach (var item in workItems) {
                  // Items after Stop are not handled. None should exist, since isStopping blocks
                  // later adds.
                  if (item.Kind == CustomWorkerItemType.Stop) {
                    result.StopWorkerItem = true;
                    break;
                  }
                  pendingItems.Add(item);
                }
                workItems.Clear();
              }
            }
            else {
              // A timeout-only pass has no queued items but still polls subscriptions below.
              pendingItems = new List<WorkItem>();
            }

            var updatedCodabixValues = new List<(ICodabixNode Node, NodeSubscription Subscription, CodabixNodeValue? Value)>();
            foreach (var pair in connectionChannelMapping) {
              // A new subscription starts with countdown 0, so it is read on its first pass and
              // then every interval milliseconds.
              pair.Value.SetCountdown((int)Math.Max(0, pair.Value.GetCountdown() - delta));

              if (pair.Value.GetCountdown() == 0) {
                pair.Value.SetCountdown(pair.Value.GetInterval());
                updatedCodabixValues.Add((pair.Key, pair.Value, null));
              }
            }

            if (updatedCodabixValues.Any()) {
              // Take cached values for subscription nodes that were already read
              lock (nodeCaches) {
                for (int i = 0; i < updatedCodabixValues.Count; i ++) {
                  var updatedCodabixValue = updatedCodabixValues[i];
                  // Subscriptions that are not always read and have been read before (dirty) get
                  // the cached device value as their previous value, which
                  // WriteErrorNodeValuesToCodabi compares against before writing.
                  if (!updatedCodabixValue.Subscription.IsAlwaysRead() && updatedCodabixValue.Subscription.IsDirty() && nodeCaches.TryGetValue(updatedCodabixValues[i].Node, out var nodeCache)) {
                    updatedCodabixValue.Value = nodeCache.GetCurrentValue();
                    updatedCodabixValues[i] = updatedCodabixValue;
                  }
                  // Set after the check, so the first poll of a subscription passes a null
                  // previous value.
                  updatedCodabixValue.Subscription.SetDirty(true);
                }
              }

              // Builds the tuple shape that ReadNodeValues and ReadValuesFromDevice expect,
              // keeping the order of updatedCodabixValues.
              var nodeValues = updatedCodabixValues.SelectList(v => (v.Node, v.Subscription.GetPath(), v.Subscription.GetTag(), v.Subscription.GetValueType(), v.Value));

              // Subscription polls pass no read-write tag and no completion callbacks.
              ReadNodeValues(connectionState, nodeValues, null, null);
            }

            result.ProcessCodabixWriteTuple = pendingItems.Where(v => v.Kind == CustomWorkerItemType.WriteNodeValues).ToArray();

            if (result.ProcessCodabixWriteTuple.Length > 0) {
              if (CanMergeWriteJobs) {
                var currentNodeValues = new List<(ICodabixNode Node, object? DevicePath, object? PathTag, CodabixNodeValue Value, object? Source)>();
                var currentNodeWriteTag = (object?)null;

                // Start of the current run of write items with equal tags. The run is flushed
                // whenever the tag changes and once more after the loop.
                var start = 0;

                for (int i = 0; i < result.ProcessCodabixWriteTuple.Length; i++) {
                  var codabixWriteTuple = result.ProcessCodabixWriteTuple[i];

                  // Compares tags with object.Equals, so two null tags match. At i == 0 there is
                  // nothing to flush yet, only the first tag to record.
                  if (!Equals(codabixWriteTuple.GetTag(), currentNodeWriteTag)) {
                    if (i > 0) {
                      TransferCodabixWriteAndCallCallback(start, i, ref connectionState, ref result, ref currentNodeValues);

                      start = i;

                      currentNodeValues.Clear();
                    }

                    currentNodeWriteTag = codabixWriteTuple.GetTag();
                  }

                  // Appends in item order, which TransferCodabixWriteAndCallCallback relies on to
                  // split the statuses back per item.
                  currentNodeValues.AddRange(codabixWriteTuple.WriteItems!);
                }

                TransferCodabixWriteAndCallCallback(start, result.ProcessCodabixWriteTuple.Length, ref connectionState, ref result, ref currentNodeValues);
              }
              else {
                // Write values to device
                foreach (var codabixWriteTuple in result.ProcessCodabixWriteTuple) {
                  // Each write job goes to the device on its own, and its callback gets exactly
                  // the statuses for its values.
                  var writeResult = TransferCodabixWriteToDevice(codabixWriteTuple.WriteItems!, codabixWriteTuple.GetTag(), ref connectionState);
                  codabixWriteTuple.GetStatusCallback()!(writeResult);
                }
              }
            }

            result.CreateSubscriptions = pendingItems.Where(v => v.Kind == CustomWorkerItemType.ReadNodeValues).ToArray();

            if (result.CreateSubscriptions.Length > 0) {
              // Keyed by node, so a node requested by several read jobs in one run is read once
              // and the last job's path, tag and type win.
              var currentInfo = new Dictionary<ICodabixNode, (object? DevicePath, object? NodePathTag, CodabixType NodeType)>();
              var start = 0;
              var currentWriteTag = (object?)null;

              for (int i = 0; i < result.CreateSubscriptions.Length; i++) {
                var subscriptionJob = result.CreateSubscriptions[i];

                if (!Equals(subscriptionJob.GetTag(), currentWriteTag)) {
                  if (i > 0) {
                    TransferCodabixReadSubscribeAndCallCallback(start, i, ref connectionState, ref result, ref currentInfo);
                    start = i;
                    currentInfo.Clear();
                  }
                  currentWriteTag = subscriptionJob.GetTag();
                }

                foreach (var val in subscriptionJob.NodeItems!) {
                  var currentNode = val.Node;
                  var currentNodeDevicePath = val.DevicePath;
                  var currentNodePathTag = val.PathTag;
                  var currentNodeType = val.NodeType;
                  currentInfo[currentNode] = (currentNodeDevicePath, currentNodePathTag, currentNodeType);
                }
              }

              // Flushes the final run; every read job's completion in it fires after that one
              // combined read.
              TransferCodabixReadSubscribeAndCallCallback(start, result.CreateSubscriptions.Length, ref connectionState, ref result, ref currentInfo);
            }

            foreach (var subscriptionJob in pendingItems.Where(v => v.Kind == CustomWorkerItemType.SubscriptionCreated || v.Kind == CustomWorkerItemType.SubscriptionRemoved)) {
              if (subscriptionJob.Kind == CustomWorkerItemType.SubscriptionCreated) {
                for (int i = 0; i < subscriptionJob.NodeItems!.Count; i++) {
                  var (node, devicePath, pathTag, nodeType) = subscriptionJob.NodeItems[i];
                  var (interval, supportsInitialValues) = subscriptionJob.SubscriptionSettings![i];
                  // A missing publishing interval defaults to 500 ms. The node must not already be
                  // subscribed, since Dictionary.Add rejects duplicate keys.
                  connectionChannelMapping.Add(node, new NodeSubscription(devicePath, pathTag, nodeType, interval ?? 500, supportsInitialValues));
                }
              }
              else {
                foreach (var (node, _, _, _) in subscriptionJob.NodeItems!) {
                  // Removing a node that is not subscribed does nothing.
                  connectionChannelMapping.Remove(node);
                }
              }
            }

            foreach (var subscriptionJob in pendingItems.Where(v => v.Kind == CustomWorkerItemType.QueueCustomWorkerItem)) {
              // Custom items run after all reads and writes of the same pass, in queue order.
              HandleCustomWorkerItem(connectionState, subscriptionJob.GetPayload()!);
            }

            // Checked last, so everything drained before the Stop item is still handled before the
            // loop ends.
            if (result.StopWorkerItem) {
              break;
            }
          }
        }
      }
      finally {
        CloseConnection(connectionState);
      }
    }

    /// <summary>
    /// Decides which values this worker may still write into Codabix. A value passes when its node
    /// is registered, or when the node's current value is the very object recorded as the cache's
    /// last value, meaning nothing else has changed it since. Passed values become the cache's
    /// current value. An unseen node gets a fresh cache with no last value, so it passes only while
    /// the node's value is null.
    /// </summary>
    private List<CodabixWriteNodeValueTuple> FilterNodeValuesBeforeWrite(IEnumerable<CodabixWriteNodeValueTuple> codabixValueTuples)
    {
      var result = new List<CodabixWriteNodeValueTuple>();

      lock(nodeCaches) {
        foreach (var codabixValueTuple in codabixValueTuples) {
          var nodeCache = nodeCaches.GetValue(codabixValueTuple.Node, k => new NodeCache());
          if (nodeCache.IsRegistered() || ReferenceEquals(codabixValueTuple.Node.Value, nodeCache.GetLastValue())) {
            nodeCache.SetCurrentValue(codabixValueTuple.Value);
            result.Add(codabixValueTuple);
          }
        }

        return result;
      }
    }

    /// <summary>
    /// Writes through the node lock and, while the write runs, watches NodeChangeCompleted to
    /// record new values of unregistered nodes as their cache's last value, which keeps
    /// FilterNodeValuesBeforeWrite working on the next write.
    /// </summary>
    private void WriteCodabixValues(IEnumerable<CodabixWriteNodeValueTuple> codabixValueTuples, ICodabixNodeService nodeService, ICodabixNodeLock nodeLock)
    {
      var completeEvent = false;

      void NodeChangeCompleted(ICodabixNodeService sender, CodabixNodeChangeCompletedEventArgs e)
      {
        // Only the first completion event during this write is handled; later ones are ignored.
        if (completeEvent) return;
        completeEvent = true;

        lock (nodeCaches) {
          foreach (var nodeValueChange in e.Changes.OfType<CodabixNodeValueChange>()) {
            if (nodeCaches.TryGetValue(nodeValueChange.Node, out var nodeCache)) {
              if (!nodeCache.IsRegistered()) {
                nodeCache.SetLastValue(nodeValueChange.NewValue);
              }
            }
          }
        }
      }

      nodeService.NodeChangeCompleted += NodeChangeCompleted;

      try {
        nodeLock.WriteNodeValuesScheduled(codabixValueTuples, CodabixWriteNodeValueMode.Combine);
      }
      finally {
        // Detached in finally so the handler does not outlive this call, even when the write
        // throws.
        nodeService.NodeChangeCompleted -= NodeChangeCompleted;
      }
    }

    /// <summary>
    /// Reads from the device, or, when a connection error is known or the read throws, writes Bad
    /// values instead. The completion callbacks then run inside the write lock.
    /// </summary>
    private void ReadNodeValues(ConnectionState connectionState, IReadOnlyList<(ICodabixNode Node, object? DevicePath, object? NodePathTag, CodabixType NodeType, CodabixNodeValue? NodeValue)> nodeValues, object? readWriteTag, IEnumerable<Action>? callbacks)
    {
      IReadOnlyList<CodabixWriteNodeValueTuple>? readValues = null;

      // Read values from device
      var connectionError = connectionState.ConnectionErrorState;
      // A stored connection error skips the device entirely, so each value gets that error's
      // message as a Bad status.
      if (connectionError == null)
      {
        try
        {
          readValues = ReadValuesFromDevice(connectionState, nodeValues, readWriteTag);
        }
        catch (Exception exception) when (exception.CanCatch())
        {
          connectionError = exception;
        }
      }

      using (bindingService.LockWrite())
      {
        if (connectionError == null)
        {
          WriteReadValuesToCodabix(readValues!);
        }
        else
        {
          // Previous values may be null here; WriteErrorNodeValuesToCodabi treats a null as
          // different and writes the bad value.
          WriteErrorNodeValuesToCodabi(connectionError, nodeValues.SelectList(v => (v.Node, v.NodeValue!)), ref connectionState);
        }

        // Callbacks run only after Codabix has been updated, so a completed read task means the
        // values are already in the nodes.
        if (callbacks != null)
        {
          foreach (var callback in callbacks)
          {
            callback();
          }
        }
      }
    }

    /// <summary>
    /// Returns one status per input value, in input order. On success, the values the device
    /// accepted are written back into Codabix; on error, every entry gets the same Bad status.
    /// </summary>
    private IReadOnlyList<CodabixNodeValueStatus?> TransferCodabixWriteToDevice(IReadOnlyList<(ICodabixNode Node, object? DevicePath, object? PathTag, CodabixNodeValue Value, object? Source)> nodeValues, object? readWriteTag, ref ConnectionState connectionState)
    {
      IReadOnlyList<CodabixNodeValueStatus?>? statusArray = null;

      // Write values to device
      var connectionError = connectionState.ConnectionErrorState;
      if (connectionError == null)
      {
        try
        {
          statusArray = WriteValuesToDevice(connectionState, nodeValues, readWriteTag);

          var count = statusArray?.Count;
          // A null or wrong-length status list is thrown as an exception and caught below like a
          // device failure, so the caller still gets a full-length list.
          if(count != nodeValues.Count) {
            throw new Exception("You need to return a status array equal to the given amount of NodeValues. The number of DevicePaths is not equal to the number of NodeValues");
          }
        }
        catch (Exception exception) when (exception.CanCatch())
        {
          connectionError = exception;
        }
      }

      if (connectionError == null)
      {
        var currentTime = DateTime.UtcNow;
        var writeBackCodabixValues = new List<CodabixWriteNodeValueTuple>();
        for (int i = 0; i < nodeValues.Count; i++)
        {
          var (node, _, _, value, source) = nodeValues[i];

          // Entries with no status or a Bad status are not written back, so their nodes keep their
          // old values.
          if (statusArray![i] == null || statusArray![i]!.Value.IsBad()) continue;

          CodabixNodeValue newValue;

          if (CanHandleStatusAndTimestamp)
          {
            newValue = new CodabixNodeValue(value.Value, value.ValueType, value.Status, value.Timestamp);
          }
          else
          {
            // Uses the device's status and one shared UTC time for the whole batch.
            newValue = new CodabixNodeValue(value.Value, value.ValueType, statusArray![i]!.Value, currentTime);
          }

          writeBackCodabixValues.Add(new CodabixWriteNodeValueTuple(node, newValue, source));
        }
        WriteReadValuesToCodabix(writeBackCodabixValues);
      }
      else
      {
        // Example: a connection error with message M and three values gives three Bad statuses,
        // each carrying M.
        var codabixNodeStatus = ToNodeValueStatus(connectionError);
        var result = new CodabixNodeValueStatus?[nodeValues.Count];
        for (int i = 0; i < result.Length; i++)
          result[i] = codabixNodeStatus;

        statusArray = result;
      }

      return statusArray!;
    }

    /// <summary>
    /// Convert exception to a codabix bad node status
    /// </summary>
    internal static CodabixNodeValueStatus ToNodeValueStatus(Exception? exception)
    {
      // A null exception maps to Good with no text, otherwise to Bad with the exception message.
      return exception == null ? new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null) : new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, exception.Message);
    }

    /// <summary>
    /// Builds one Bad value per node from the exception and writes only those that differ from the
    /// previous value, so a repeating error does not rewrite the same bad value. It returns every
    /// built value, including the skipped ones.
    /// </summary>
    private List<CodabixNodeValue> WriteErrorNodeValuesToCodabi(Exception exception, IEnumerable<(ICodabixNode Node, CodabixNodeValue? NodeValue)> nodeValues, ref ConnectionState connectionState)
    {
      var result = new List<CodabixNodeValue>();

      using var nodeLock = bindingService.LockWrite();

      var valueTuples = new List<CodabixWriteNodeValueTuple>();

      foreach (var (node, prevValue) in nodeValues)
      {
        var newValue = new CodabixNodeValue(null, ToNodeValueStatus(exception));
        result.Add(newValue);

        if (prevValue == null || !SubscriptionNodeValueEquals(newValue, prevValue))
        {
          valueTuples.Add(new CodabixWriteNodeValueTuple(node, newValue, null));
        }
      }

      // Goes through the same cache filter as device reads, so nodes released by PrepareStop are
      // not overwritten with errors.
      valueTuples = FilterNodeValuesBeforeWrite(valueTuples);

      try
      {
        WriteCodabixValues(valueTuples, bindingService.NodeService, nodeLock);
      }
      catch (Exception exc) when (exc.CanCatch())
      {
        HandleCodabixWriteException(valueTuples, bindingService.NodeService, nodeLock, exc);
      }

      return result;
    }

    /// <summary>
    /// Sends the combined values of items start to end-1 in one device write, using the first
    /// item's tag, then splits the statuses. Example: items of 2 and 3 values get statuses 0 to 1
    /// and 2 to 4.
    /// </summary>
    private void TransferCodabixWriteAndCallCallback(int start, int end, ref ConnectionState connectionState, ref CustomWorkerQuery result, ref List<(ICodabixNode Node, object? DevicePath, object? NodePathTag, CodabixNodeValue Value, object? Source)> currentNodeValues)
    {
      var writeAllResult = TransferCodabixWriteToDevice(currentNodeValues, result.ProcessCodabixWriteTuple![start].GetTag(), ref connectionState);

      var j = 0;
      // j is the offset of item i's first status in the combined list.
      for (int i = start; i < end; i++) {
        var codabixWriteTuple = result.ProcessCodabixWriteTuple[i];
        var splittedReadResults = new List<CodabixNodeValueStatus?>();
        for (int k = 0; k < codabixWriteTuple.WriteItems!.Count; k++) {
          splittedReadResults.Add(writeAllResult[j + k]);
        }
        j += codabixWriteTuple.WriteItems!.Count;

        codabixWriteTuple.GetStatusCallback()!(splittedReadResults);
      }
    }

    private void TransferCodabixReadSubscribeAndCallCallback(int start, int end, ref ConnectionState connectionState, ref CustomWorkerQuery result, ref Dictionary<ICodabixNode, (object? DevicePath, object? NodePathTag, CodabixType NodeType)> currentInfo)
    {
      // Reads the merged node set once, with the first job's tag, and passes every job's
      // completion to run after the values reach Codabix.
      ReadNodeValues(connectionState, currentInfo.Select(p => (p.Key, p.Value.DevicePath, p.Value.NodePathTag, p.Value.NodeType, (CodabixNodeValue?)null)).ToList(), result.CreateSubscriptions![start].GetTag(), GetCompletionCallbacks(result.CreateSubscriptions, start, end));
    }

    /// <summary>
    /// Lazy; ReadNodeValues enumerates it only after the Codabix write, and items without a
    /// completion are skipped.
    /// </summary>
    private static IEnumerable<Action> GetCompletionCallbacks(WorkItem[] items, int start, int end)
    {
      for (int i = start; i < end; i++) {
        var completion = items[i].GetCompletion();
        if (completion != null) {
          yield return completion;
        }
      }
    }

    /// <summary>
    /// Turns Codabix read and subscription calls into worker queue items, so the device work
    /// happens on the worker thread.
    /// </summary>
    private sealed class NodeReaderAdapter : CodabixNodeReader
    {
      public NodeReaderAdapter(CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection> worker)
      {
        this.worker = worker;
      }

      public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes)
      {
        // When reads and writes are disabled, the request completes at once without touching the
        // device or the nodes.
        if (!worker.isReadWriteEnabled) {
          return Task.CompletedTask;
        }

        worker.HandleBeforeNodeReaderWriterAction();
        var tag = worker.GetReadWriteNodeActionTag();

        // The node path is used as device path, and the tag hook lets a subclass mark nodes for
        // special handling.
        var nodeValues = nodes.Select(node => (node, (object?)node.Path, worker.GetNodePathTag(node), node.ValueType)).ToList();
        var completionSource = new TaskCompletionSource();

        var item = new WorkItem(CustomWorkerItemType.ReadNodeValues);
        item.SetCompletion(completionSource.SetResult);
        item.NodeItems = nodeValues;
        item.SetTag(tag);
        worker.AddCustomWorkerItem(item);

        // The task completes when the worker, after writing the read values, invokes the SetResult
        // stored as completion.
        return completionSource.Task;
      }

      public override void SubscriptionCreated(IEnumerable<(ICodabixNode, int?, bool)> subscriptions)
      {
        IEnumerable<(ICodabixNode Node, int? PublishingInterval, bool SupportsInitialValues)> nodes = subscriptions;
        if (!worker.isReadWriteEnabled) {
          return;
        }

        worker.HandleBeforeNodeReaderWriterAction();
        var nodeValues = nodes.Select(node => (node.Node, (object?)node.Node.Path, worker.GetNodePathTag(node.Node), node.Node.ValueType)).ToList();
        // Index-aligned with nodeValues, so the worker pairs settings[i] with node i.
        var nodeApplyValues = nodes.Select(v => (v.PublishingInterval, v.SupportsInitialValues)).ToList();

        worker.AddCustomWorkerItem(new WorkItem(CustomWorkerItemType.SubscriptionCreated) {
          NodeItems = nodeValues,
          SubscriptionSettings = nodeApplyValues
        });
      }

      /// <summary>
      /// Queued like other items, so a removal takes effect only when the worker reaches it, after
      /// earlier items in the queue.
      /// </summary>
      public override void SubscriptionRemoved(IEnumerable<ICodabixNode> nodes)
      {
        if (!worker.isReadWriteEnabled) {
          return;
        }

        worker.HandleBeforeNodeReaderWriterAction();
        var nodeValues = nodes.Select(node => (node, (object?)node.Path, worker.GetNodePathTag(node), node.ValueType)).ToList();

        worker.AddCustomWorkerItem(new WorkItem(CustomWorkerItemType.SubscriptionRemoved) {
          NodeItems = nodeValues
        });
        return;
      }

      private readonly CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection> worker;
    }

    /// <summary>
    /// Turns Codabix node writes into worker queue items and returns the device statuses as a task.
    /// </summary>
    private sealed class NodeWriterAdapter : CodabixNodeWriter
    {
      public NodeWriterAdapter(CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection> worker)
      {
        this.worker = worker;
      }

      public override IReadOnlyList<bool> SelectNodesToHandle(IReadOnlyList<ICodabixNode> nodes)
      {
        // Claiming no nodes while disabled keeps writes from reaching WriteValuesAsync at all.
        if (!worker.isReadWriteEnabled)
          return nodes.SelectList(_ => false);

        return base.SelectNodesToHandle(nodes);
      }

      public override Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> nodeValues)
      {
        worker.HandleBeforeNodeReaderWriterAction();
        var tag = worker.GetReadWriteNodeActionTag();

        var nodeValuesConverted = nodeValues.Select(t => (t.Node, (object?)t.Node.Path, worker.GetNodePathTag(t.Node), t.Value, (object?)t.Source)).ToList();
        var completionSource = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();

        var item = new WorkItem(CustomWorkerItemType.WriteNodeValues) {
          WriteItems = nodeValuesConverted,
        };
        // The worker completes the task with one status per value, in the order of nodeValues.
        item.SetStatusCallback(completionSource.SetResult);
        item.SetTag(tag);
        worker.AddCustomWorkerItem(item);

        return completionSource.Task;
      }

      private readonly CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection> worker;
    }

    /// <summary>
    /// State of the device connection that is passed to all functions executed in the worker thread.
    /// </summary>
    protected partial class ConnectionState
    {
      /// <summary>
      /// While set, reads and writes skip the device and report Bad statuses with this exception's
      /// message.
      /// </summary>
      public Exception? ConnectionErrorState {
        get => connectionError;
        set => connectionError = value;
      }

      public object? Tag {
        get => tag;
        set => tag = value;
      }

      private Exception? connectionError = null;
      private object? tag = null;
    }

    /// <summary>
    /// Polling state of one subscribed node: the device path, tag and type to read, the reload
    /// interval, a countdown to the next read, and a dirty flag set after the first read.
    /// </summary>
    private sealed class NodeSubscription
    {
      public NodeSubscription(object? path, object? tag, CodabixType valueType, int interval, bool alwaysRead)
      {
        this.path = path;
        this.tag = tag;
        this.valueType = valueType;
        this.interval = interval;
        this.alwaysRead = alwaysRead;
      }

      public object? GetPath() => path;
      public object? GetTag() => tag;
      public CodabixType GetValueType() => valueType;
      public int GetInterval() => interval;
      public bool IsAlwaysRead() => alwaysRead;
      public int GetCountdown() => countdown;
      public void SetCountdown(int value) => countdown = value;
      public bool IsDirty() => dirty;
      public void SetDirty(bool value) => dirty = value;

      private readonly object? path;
      private readonly object? tag;
      private readonly CodabixType valueType;
      private readonly int interval;
      private readonly bool alwaysRead;
      private int countdown;
      private bool dirty;
    }

    /// <summary>
    /// Per-node bookkeeping: whether this worker owns the node, the last value taken from the
    /// device, and the value the node held when the worker last released or wrote it.
    /// </summary>
    private sealed class NodeCache
    {
      public bool IsRegistered() => isRegistered;
      public void SetRegistered(bool value) => isRegistered = value;
      public CodabixNodeValue? GetCurrentValue() => currentValue;
      public void SetCurrentValue(CodabixNodeValue? value) => currentValue = value;
      public CodabixNodeValue? GetLastValue() => lastValue;
      public void SetLastValue(CodabixNodeValue? value) => lastValue = value;

      private bool isRegistered;
      private CodabixNodeValue? currentValue;
      private CodabixNodeValue? lastValue;
    }

    private enum CustomWorkerItemType
    {
      ReadNodeValues,
      WriteNodeValues,
      SubscriptionCreated,
      SubscriptionRemoved,
      QueueCustomWorkerItem,
      Stop,
    }

    /// <summary>
    /// Per-pass results of the worker loop: the write and read jobs drained this pass and whether
    /// Stop was seen.
    /// </summary>
    private struct CustomWorkerQuery
    {
      public WorkItem[]? ProcessCodabixWriteTuple { get; set; } = null;
      public WorkItem[]? CreateSubscriptions { get; set; } = null;
      public bool StopWorkerItem { get; set; } = false;

      public CustomWorkerQuery()
      {
      }
    }

    /// <summary>
    /// Walks the variable tree depth-first, since each variable is itself a collection of child
    /// variables. Non-folder nodes get a registered cache with no last value, and the reader and
    /// writer adapters are registered on them.
    /// </summary>
    private void ConnectNodes(IEnumerable<TVariable> variables)
    {
      foreach (var writeVariable in variables) {
        var node = writeVariable.Binding.Node;
        if (node != null && !node.Type.IsFolderNode()) {
          var nodeCache = nodeCaches.GetValue(node, k => new NodeCache());
          nodeCache.SetRegistered(true);
          nodeCache.SetLastValue(null);
          RegisterVariable(writeVariable);
          // Registered with 100, the same value used to unregister them.
          node.RegisterReader(nodeReader, 100);
          node.RegisterWriter(nodeWriter, 100);
        }

        ConnectNodes(writeVariable);
      }
    }

    private void DisconnectNodes(IEnumerable<TVariable> variables)
    {
      foreach (var writeVariable in variables) {
        var node = writeVariable.Binding.Node;
        if (node != null && !node.Type.IsFolderNode()) {
          if (nodeCaches.TryGetValue(node, out var nodeCache)) {
            nodeCache.SetRegistered(false);
            // Records the node's value at release time; FilterNodeValuesBeforeWrite later writes
            // only while the node still holds this exact object.
            nodeCache.SetLastValue(node.Value);
          }
          node.UnregisterReader(nodeReader, 100);
          node.UnregisterWriter(nodeWriter, 100);
          UnregisterVariable(writeVariable);
        }

        DisconnectNodes(writeVariable);
      }
    }

    /// <summary>
    /// Same registration walk as ConnectNodes, used for variables added at runtime.
    /// </summary>
    private void ConnectAddedNodes(IEnumerable<TVariable> variables)
    {
      foreach (var addedVariable in variables) {
        var node = addedVariable.Binding.Node;
        if (node != null && !node.Type.IsFolderNode()) {
          var nodeCache = nodeCaches.GetValue(node, k => new NodeCache());
          nodeCache.SetRegistered(true);
          nodeCache.SetLastValue(null);
          RegisterVariable(addedVariable);
          node.RegisterReader(nodeReader, 100);
          node.RegisterWriter(nodeWriter, 100);
        }

        ConnectAddedNodes(addedVariable);
      }
    }

    /// <summary>
    /// Same release walk as DisconnectNodes, used for variables removed at runtime.
    /// </summary>
    private void DisconnectRemovedNodes(IEnumerable<TVariable> variables)
    {
      foreach (var removedVariable in variables) {
        var node = removedVariable.Binding.Node;
        if (node != null && !node.Type.IsFolderNode()) {
          if (nodeCaches.TryGetValue(node, out var nodeCache)) {
            nodeCache.SetRegistered(false);
            nodeCache.SetLastValue(node.Value);
          }
          node.UnregisterReader(nodeReader, 100);
          node.UnregisterWriter(nodeWriter, 100);
          UnregisterVariable(removedVariable);
        }

        DisconnectRemovedNodes(removedVariable);
      }
    }

    /// <summary>
    /// Keeps registrations in step with runtime changes to the variable tree; only Add and Remove
    /// actions change registrations.
    /// </summary>
    private void Variables_CollectionChangedRecursive(object? sender, NotifyCollectionChangedEventArgs e)
    {
      // Same lock order as Start and PrepareStop, the write lock first and then nodeCaches, so
      // these paths cannot deadlock each other.
      using (bindingService.LockWrite()) {
        lock (nodeCaches) {
          if (e.Action == NotifyCollectionChangedAction.Add) {
            var list = new List<TVariable>();
            foreach (TVariable t in e.NewItems!) {
              list.Add(t);
            }
            ConnectAddedNodes(list);
          }
          else if (e.Action == NotifyCollectionChangedAction.Remove) {
            var list = new List<TVariable>();
            foreach (TVariable t in e.OldItems!) {
              list.Add(t);
            }
            DisconnectRemovedNodes(list);
          }
        }
      }
    }

    private void Variables_PropertyChangedRecursive(object? sender, PropertyChangedEventArgs e)
    {

    }

    private readonly ICodabixEntityService bindingService;
    private readonly string logPrefix;
    private readonly ICodabixBasicChannel<TVariableCollection, TVariable> channel;
    private readonly NodeReaderAdapter nodeReader;
    private readonly NodeWriterAdapter nodeWriter;
    /// <summary>
    /// Weak keys let a cache live as long as its node without keeping the node alive; the table is
    /// also the lock object for all cache access.
    /// </summary>
    private readonly ConditionalWeakTable<ICodabixNode, NodeCache> nodeCaches = new ConditionalWeakTable<ICodabixNode, NodeCache>();
    private readonly Thread workerThread;
    /// <summary>
    /// Pending items shared between producers and the worker thread; it is also the lock for
    /// isStopping.
    /// </summary>
    private readonly List<WorkItem> workItems;
    private readonly SemaphoreSlim workSignal;
    /// <summary>
    /// Written in Start under the write lock and read by the adapters without a lock.
    /// </summary>
    private bool isReadWriteEnabled;
    private string? nodeName;
    private bool isStopping;
  }
}
