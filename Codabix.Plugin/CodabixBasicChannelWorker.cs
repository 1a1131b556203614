/*
 * Runs one dedicated worker thread per channel, and that thread does all device I/O for the
 * channel's bound Codabix nodes. Start registers a reader and a writer on each non-folder node.
 * Those callbacks turn read, write and subscription requests into queued work items and signal a
 * semaphore. The thread drains the queue in batches, polls subscribed nodes on their intervals and
 * checks the connection periodically. Values read from the device are written back into Codabix
 * under the entity write lock, and per-node state decides whether late results for unregistered
 * nodes may still be applied. Shutdown needs PrepareStop, which unregisters everything and queues
 * a close item, before Stop, which joins the thread.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Codabix.EntityModel;
using Codabix.Threading;
using Codabix.Threading.Utils;
using Codabix.Collections.Specialized;
using Lorvirix;

namespace Codabix.Plugin
{
	public abstract partial class CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection>
		where TVariableCollection : CodabixBasicModuleVariableCollection<TVariable>
		where TVariable : CodabixBasicModuleVariable<TVariable>
	{
		/// <summary>
		/// Per-node bookkeeping keyed weakly by node, so an entry disappears when its node is
		/// collected. It is accessed under a lock on itself, taken inside the entity write lock
		/// wherever both are held; Stop clears it only after the thread has ended.
		/// </summary>
		private readonly ConditionalWeakTable<ICodabixNode, NodeState> _nodeStateMap;
		private readonly ICodabixEntityService _entityService;
		private readonly string _threadName;
		private readonly ICodabixBasicChannel<TVariableCollection, TVariable> _channel;
		private readonly CustomNodeReader _nodeReader;
		private readonly CustomNodeWriter _nodeWriter;
		private readonly Thread _workerThread;
		/// <summary>
		/// Pending work items. The list object is also the lock that guards _isStopped, so checking
		/// the flag and appending an item happen atomically.
		/// </summary>
		private readonly List<CustomWorkerItem> _customWorkerItems;
		/// <summary>
		/// Starts at zero and is released only while its count is zero, so it holds at most one
		/// signal however many items are queued; one wake-up drains the whole list.
		/// </summary>
		private readonly SemaphoreSlim _customWorkerItemAvailable;
		/// <summary>
		/// Cached in Start before the thread starts. When false, reads and subscription changes
		/// return without queuing anything and every write is declined.
		/// </summary>
		private bool _canProcessReadsAndWrites;
		private string _channelName;
		private bool _isStopped;

		protected CodabixBasicChannelWorker(string className, ICodabixBasicChannel<TVariableCollection, TVariable> channel)
		{
			_nodeStateMap = new ConditionalWeakTable<ICodabixNode, NodeState>();
			// A channel whose binding has no entity service is rejected with ArgumentException.
			_entityService = channel.Binding.Service ?? throw new ArgumentException();
			_threadName = "<" + className + ">";
			_channel = channel;
			_nodeReader = new CustomNodeReader(this);
			_nodeWriter = new CustomNodeWriter(this);
			_customWorkerItems = new List<CustomWorkerItem>();
			_customWorkerItemAvailable = new SemaphoreSlim(0);
			// Created here but started only in Start, after the nodes are registered.
			_workerThread = CodabixTaskFactory.CreateThread(WorkerThreadAction);
		}

		/// <summary>
		/// Milliseconds between connection checks, and the longest the loop waits for work when no
		/// subscription is due; -1 makes the wait block until an item arrives while nothing is
		/// subscribed.
		/// </summary>
		protected virtual int ConnectionCheckInterval => 5000;
		/// <summary>
		/// When true, consecutive write jobs with an equal NodeTag are sent to the device in one
		/// call.
		/// </summary>
		protected virtual bool CanMergeWriteJobs => false;
		protected virtual bool CanHandleStatusAndTimestamp => false;
		protected ICodabixEntityService EntityService => _entityService;
		protected ICodabixBasicChannel<TVariableCollection, TVariable> Channel => _channel;

		/// <summary>
		/// Returns false once PrepareStop has run. Otherwise the tag is passed to
		/// HandleCustomWorkerItem on the worker thread, after that batch's polls, writes, reads and
		/// subscription changes.
		/// </summary>
		public bool QueueCustomWorkerItem(object workerItem)
		{
			var changedNodesList = _customWorkerItems;
			lock (changedNodesList)
			{
				if (_isStopped)
					return false;
				var customWorkerItem = new CustomWorkerItem(CustomWorkerItempType.CustomWorkerItem);
				customWorkerItem.Tag = workerItem;
				// EnqueueJob takes the same monitor again; Monitor locks are reentrant, so this
				// does not block.
				EnqueueJob(customWorkerItem);
				return true;
			}
		}
		public void Start()
		{
			// Runs under the entity write lock so that no node change can interleave with
			// registration. The thread starts only after the flag, the channel name and the node
			// registrations are in place.
			using (var codabixNodeLock = _entityService.LockWrite())
			{
				_canProcessReadsAndWrites = CanProcessReadsAndWrites(codabixNodeLock);
				_channelName = _channel.Name;
				lock (_nodeStateMap)
				{
					RegisterNodes(_channel.Variables);
				}
				_channel.Variables.CollectionChangedRecursive += OnChannelVariablesChangedRecursive;
				_channel.Variables.PropertyChangedRecursive += OnChannelVariablesPropertyChanged;
				_workerThread.Start();
			}
		}

		public void PrepareStop()
		{
			// Detaches the change events before unregistering, so no collection change can
			// re-register a node afterwards.
			using (_entityService.LockWrite())
			{
				_channel.Variables.CollectionChangedRecursive -= OnChannelVariablesChangedRecursive;
				_channel.Variables.PropertyChangedRecursive -= OnChannelVariablesPropertyChanged;
				lock (_nodeStateMap)
				{
					UnregisterNodes(_channel.Variables);
				}
			}
			var changedNodesList = _customWorkerItems;
			lock (changedNodesList)
			{
				// Queued before _isStopped is set, because EnqueueJob discards items once stopped.
				// Later items only get their completion callbacks invoked, with no result.
				EnqueueJob(new CustomWorkerItem(CustomWorkerItempType.ConnectionClose));
				_isStopped = true;
			}
		}

		/// <summary>
		/// Must follow PrepareStop. The loop ends only after it handles the close item or when an
		/// exception escapes, so otherwise Join would wait indefinitely.
		/// </summary>
		public void Stop()
		{
			_workerThread.Join();
			_customWorkerItemAvailable.Dispose();
			_nodeStateMap.Clear();
		}

		protected virtual bool CanProcessReadsAndWrites(ICodabixNodeLock nodeLock)
		{
			return true;
		}
		protected virtual void RegisterVariable(TVariable variable)
		{
		}
		protected virtual void UnregisterVariable(TVariable variable)
		{
		}
		protected virtual void InitializeWorker(ConnectionState state)
		{
		}
		protected virtual void HandleCustomWorkerItem(ConnectionState connectionState, object item)
		{
		}
		protected virtual bool SubscriptionNodeValueEquals(CodabixNodeValue currentValue, CodabixNodeValue previousValue)
		{
			return CodabixNodeValue.AreNodeValuesEqual(currentValue, previousValue);
		}
		/// <summary>
		/// Prefixes the class-name tag and channel name; for example, className "Foo" and channel
		/// "Ch1" log as "&lt;Foo&gt;(Ch1): text".
		/// </summary>
		protected void Log(string text, CodabixRuntimeLogCategory category = CodabixRuntimeLogCategory.Load)
		{
			CodabixRuntimeLog.Log($"{_threadName}({_channelName}): {text}", category);
		}
		protected virtual object GetNodePathTag(ICodabixNode node)
		{
			return null;
		}
		protected virtual void HandleBeforeNodeReaderWriterAction()
		{
		}
		protected virtual object GetReadWriteNodeActionTag()
		{
			return null;
		}
		/// <summary>
		/// Takes the write lock, drops values for unregistered nodes whose value has changed since,
		/// then writes the rest. A write failure goes to HandleCodabixWriteException instead of
		/// propagating.
		/// </summary>
		protected void WriteReadValuesToCodabix(IReadOnlyList<CodabixWriteNodeValueTuple> codabixValueTuples)
		{
			using (var nodeLock = _entityService.LockWrite())
			{
				codabixValueTuples = FilterChangedCodabixValueTuples(codabixValueTuples);
				try
				{
					WriteReadValuesToCodabix(codabixValueTuples, _entityService.NodeService, nodeLock);
				}
				catch (Exception exception) when (exception.CanCatch())
				{
					HandleCodabixWriteException(codabixValueTuples, _entityService.NodeService, nodeLock, exception);
				}
			}
		}
		/// <summary>
		/// Fallback in up to three steps. First it rewrites the batch with each failed entry
		/// replaced by a Bad status carrying its error message. If that also fails per node, it
		/// writes only the original entries that did not fail the second time and logs each failing
		/// one. Any other error is logged.
		/// </summary>
		protected void HandleCodabixWriteException(IReadOnlyList<CodabixWriteNodeValueTuple> codabixValueTuples, ICodabixNodeService nodeService, ICodabixNodeLock nodeLock, Exception exception)
		{
			if (exception is CodabixWriteNodeValueException writeNodeValueException)
			{
				// A copy, so the original tuples stay available for the third attempt.
				var writeValueTuples = new List<CodabixWriteNodeValueTuple>(codabixValueTuples);
				foreach (var entry in writeNodeValueException.Entries)
				{
					var writeValueTuple = codabixValueTuples[entry.Index];
					// Replace original value with the status of the write error
					writeValueTuples[entry.Index] = new CodabixWriteNodeValueTuple(
						writeValueTuple.Node,
						new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, entry.Exception.Message)),
						writeValueTuple.Source,
						writeValueTuple.ActualValueWriteOption,
						writeValueTuple.HistoryValueWriteOption);
				}
				try
				{
					// Only CodabixWriteNodeValueException is caught for this retry; any other
					// exception type propagates to the caller.
					WriteReadValuesToCodabix(writeValueTuples, nodeService, nodeLock);
				}
				catch (CodabixWriteNodeValueException writeNodeValueException2)
				{
					writeValueTuples.Clear();
					var index = 0;
					// Merges the entries against the positions, assuming the entries are sorted by
					// Index. For example, with 5 tuples and failures at 1 and 3, tuples 0, 2 and 4
					// are rewritten and 1 and 3 are logged.
					for (var i = 0; i < codabixValueTuples.Count; i++)
					{
						while (index < writeNodeValueException2.Entries.Count && writeNodeValueException2.Entries[index].Index < i)
						{
							index++;
						}
						if (index < writeNodeValueException2.Entries.Count && writeNodeValueException2.Entries[index].Index == i)
						{
							Log($"Node '{codabixValueTuples[i].Node}': Could not write value: {writeNodeValueException2.Entries[index].Exception.Message}", CodabixRuntimeLogCategory.Error);
						}
						else
						{
							writeValueTuples.Add(codabixValueTuples[i]);
						}
					}
					try
					{
						WriteReadValuesToCodabix(writeValueTuples, nodeService, nodeLock);
					}
					catch (Exception exception2) when (exception2.CanCatch())
					{
						Log($"Could not write values: {exception2.Message}", CodabixRuntimeLogCategory.Error);
					}
				}
			}
			else
			{
				Log($"Could not write values: {exception.Message}", CodabixRuntimeLogCategory.Error);
			}
		}
		/// <summary>
		/// After stop, the item is not queued; instead its completion callback runs at once, so any
		/// awaiting task still finishes.
		/// </summary>
		private void EnqueueJob(CustomWorkerItem customWorkerItem)
		{
			var changedNodesList = _customWorkerItems;
			lock (changedNodesList)
			{
				if (!_isStopped)
				{
					_customWorkerItems.Add(customWorkerItem);
					if (_customWorkerItemAvailable.CurrentCount == 0)
						_customWorkerItemAvailable.Release();
				}
				else
				{
					// Both accessors read one shared delegate field, so only the one matching the
					// stored delegate's type fires. A read's task completes, and a write's task
					// receives a null status list.
					customWorkerItem.CompletedAction?.Invoke();
					customWorkerItem.WriteCompletedAction?.Invoke(null);
				}
			}
		}
		/// <summary>
		/// The worker loop. Each pass waits for a signal or the next due poll, updates the
		/// connection, and then handles the batch in a fixed order: polls, writes, reads,
		/// subscription changes and custom items. The loop leaves after a close item.
		/// </summary>
		private void WorkerThreadAction()
		{
			var connectionState = new ConnectionState();
			// Only this thread touches the subscriptions, and it changes them only by processing
			// queued items, so they need no lock.
			var subscribedNodes = new Dictionary<ICodabixNode, SubscriptionParameter>();

			InitializeWorker(connectionState);

			UpdateChannelStatus(0, "Initializing");

			try
			{
				var checkInterval = ConnectionCheckInterval;
				CheckConnectionAndUpdateStatus(connectionState, true);
				// Timestamps are kept in whole milliseconds to match the poll and check intervals.
				var lastHandleTicks = CodabixTimeUtils.GetTimestampTicks(true) / TimeSpan.TicksPerMillisecond;

				while (true)
				{
					var waitTime = ConnectionCheckInterval;
					var hasSubscriptions = false;
					if (subscribedNodes.Count > 0)
					{
						// The wait is capped by the soonest due poll. For example, with an
						// interval of 5000 and subscriptions 300 and 800 ms from due, waitTime is
						// 300.
						waitTime = Math.Min(waitTime, Math.Max(0, subscribedNodes.Min(o => o.Value.RemainingMillisecondsUntilNextPoll)));
						hasSubscriptions = true;
					}
					// Time already spent since the last pass is subtracted, clamped at 0. For
					// example, if 120 ms have passed, the wait becomes 180 ms.
					var wasSignaled = _customWorkerItemAvailable.Wait(waitTime == -1 ? -1 : (int)Math.Max(0L, waitTime - ((CodabixTimeUtils.GetTimestampTicks(true) / TimeSpan.TicksPerMillisecond) - lastHandleTicks)));
					var currentHandleTicks = CodabixTimeUtils.GetTimestampTicks(true) / TimeSpan.TicksPerMillisecond;
					var handleTicks = currentHandleTicks - lastHandleTicks;
					lastHandleTicks = currentHandleTicks;
					// Counts down across passes. For example, from 5000, passes of 3000 and 2500
					// ms leave 2000 and then 0, which triggers a check and a reset to 5000.
					checkInterval = (int)Math.Max(0L, checkInterval - handleTicks);
					var checkConnection = false;
					if (checkInterval == 0)
					{
						checkInterval = ConnectionCheckInterval;
						checkConnection = true;
					}
					CheckConnectionAndUpdateStatus(connectionState, checkConnection);

					// A timeout with no subscriptions means there is nothing to handle, so only
					// the connection check runs.
					if (wasSignaled | hasSubscriptions)
					{
						var closeConnection = false;

						List<CustomWorkerItem> actCustomWorkerItems;

						if (wasSignaled)
						{
							var changedNodesList = _customWorkerItems;
							lock (changedNodesList)
							{
								actCustomWorkerItems = new List<CustomWorkerItem>(_customWorkerItems.Count);
								foreach (var customWorkerItem in _customWorkerItems)
								{
									// Stops collecting at the close item. Nothing can follow it,
									// because _isStopped is set under the same lock right after it
									// is queued.
									if (customWorkerItem.Type == CustomWorkerItempType.ConnectionClose)
									{
										closeConnection = true;
										break;
									}
									actCustomWorkerItems.Add(customWorkerItem);
								}
								// The whole list is cleared so that no item is handled twice.
								_customWorkerItems.Clear();
							}
						}
						else
						{
							actCustomWorkerItems = new List<CustomWorkerItem>();
						}

						var dueNodes = new List<(ICodabixNode Node, SubscriptionParameter Parameter, CodabixNodeValue PreviousValue)>();
						foreach (var actNode in subscribedNodes)
						{
							// Counts each subscription down by the elapsed time. New subscriptions
							// start at 0, so each is read on the first pass after it is created.
							actNode.Value.RemainingMillisecondsUntilNextPoll = (int)Math.Max(0L, actNode.Value.RemainingMillisecondsUntilNextPoll - handleTicks);

							if (actNode.Value.RemainingMillisecondsUntilNextPoll == 0)
							{
								actNode.Value.RemainingMillisecondsUntilNextPoll = actNode.Value.PollInterval;
								dueNodes.Add((actNode.Key, actNode.Value, null));
							}
						}
						if (dueNodes.Any())
						{
							lock (_nodeStateMap)
							{
								for (var i = 0; i < dueNodes.Count; i++)
								{
									var dueNode = dueNodes[i];
									// After a node's first poll, and unless it updates on property
									// changes, the last value this worker wrote for it is passed
									// as the previous value. That lets an unchanged error status
									// be left unwritten.
									if (!dueNode.Parameter.UpdateOnPropertyChanged && dueNode.Parameter.ValueProcessed && _nodeStateMap.TryGetValue(dueNodes[i].Node, out var nodeState))
									{
										dueNode.PreviousValue = nodeState.LastWrittenValue;
										// The list holds value-tuple copies, so the modified copy
										// must be stored back.
										dueNodes[i] = dueNode;
									}
									dueNode.Parameter.ValueProcessed = true;
								}
							}
							// Due polls use no action tag and have no completion callbacks.
							ReadValuesFromDeviceAndWriteToCodabix(dueNodes.SelectList(o => (o.Node, o.Parameter.Path, o.Parameter.PathTag, o.Parameter.ValueType, o.PreviousValue)), null, null, connectionState);
						}

						var writeJobsArray = actCustomWorkerItems.Where(o => o.Type == CustomWorkerItempType.Write).ToArray();

						// Splits the merged status list back into jobs by their tuple counts;
						// WriteValuesToDevice must return one status per tuple, in order. For
						// example, jobs of 2 and 3 tuples receive statuses 0–1 and 2–4.
						void writeMergedJobs(int startIndex, int endIndex, List<(ICodabixNode, object, object, CodabixNodeValue, object)> mergedValueTuples, object nodeTag)
						{
							var writtenStatuses = WriteValuesToDevice(mergedValueTuples, nodeTag, connectionState);
							var statusIndex = 0;
							for (var j = startIndex; j < endIndex; j++)
							{
								var startWorkerItem = writeJobsArray[j];
								var jobStatuses = new List<CodabixNodeValueStatus?>();
								for (var k = 0; k < startWorkerItem.CodabixValueTuples.Count; k++)
								{
									jobStatuses.Add(writtenStatuses[statusIndex + k]);
								}
								statusIndex += startWorkerItem.CodabixValueTuples.Count;
								// Completes the task returned by WriteValuesAsync for that job.
								startWorkerItem.WriteCompletedAction(jobStatuses);
							}
						}

						if (writeJobsArray.Length != 0)
						{
							if (CanMergeWriteJobs)
							{
								// Merge consecutive jobs with the same node tag
								var newElementTags = new List<(ICodabixNode, object, object, CodabixNodeValue, object)>();
								var index = 0;
								object groupNodeTag = null;
								// Groups runs of equal NodeTag. The i > 0 check keeps a first job
								// whose tag is null from flushing an empty group.
								for (var i = 0; i < writeJobsArray.Length; i++)
								{
									var workerItem = writeJobsArray[i];
									if (!Equals(workerItem.NodeTag, groupNodeTag))
									{
										if (i > 0)
										{
											writeMergedJobs(index, i, newElementTags, groupNodeTag);
											index = i;
											newElementTags.Clear();
										}
										groupNodeTag = workerItem.NodeTag;
									}
									newElementTags.AddRange(workerItem.CodabixValueTuples);
								}
								// Flushes the last group, which is always non-empty here.
								writeMergedJobs(index, writeJobsArray.Length, newElementTags, groupNodeTag);
							}
							else
							{
								foreach (var workerItem in writeJobsArray)
								{
									var writtenItems = WriteValuesToDevice(workerItem.CodabixValueTuples, workerItem.NodeTag, connectionState);
									workerItem.WriteCompletedAction(writtenItems);
								}
							}
						}

						var readJobsArray = actCustomWorkerItems.Where(o => o.Type == CustomWorkerItempType.Read).ToArray();

						// Lazy, so the callbacks are collected only when
						// ReadValuesFromDeviceAndWriteToCodabix runs them after the values are
						// written.
						IEnumerable<Action> getCompletedActions(int startIndex, int endIndex)
						{
							for (var j = startIndex; j < endIndex; j++)
							{
								var completedAction = readJobsArray[j].CompletedAction;
								if (completedAction != null)
								{
									yield return completedAction;
								}
							}
						}

						void readNodesGroup(int startIndex, int endIndex, Dictionary<ICodabixNode, (object, object, CodabixType)> readNodes, object nodeTag)
						{
							ReadValuesFromDeviceAndWriteToCodabix(
								readNodes.Select(o => (o.Key, o.Value.Item1, o.Value.Item2, o.Value.Item3, (CodabixNodeValue)null)).ToList(),
								nodeTag,
								getCompletedActions(startIndex, endIndex),
								connectionState);
						}

						// Consecutive read jobs with an equal NodeTag are read together, and the
						// dictionary reads each node only once per group.
						if (readJobsArray.Length != 0)
						{
							var changedVariables = new Dictionary<ICodabixNode, (object, object, CodabixType)>();
							var index = 0;
							object groupTag = null;
							for (var i = 0; i < readJobsArray.Length; i++)
							{
								var readJob = readJobsArray[i];
								if (!Equals(readJob.NodeTag, groupTag))
								{
									if (i > 0)
									{
										readNodesGroup(index, i, changedVariables, groupTag);
										index = i;
										changedVariables.Clear();
									}
									groupTag = readJob.NodeTag;
								}

								foreach (var (node, path, pathTag, type) in readJob.NodeTuples)
								{
									// A node requested again later in the same group keeps the
									// last job's path, path tag and type.
									changedVariables[node] = (path, pathTag, type);
								}
							}
							readNodesGroup(index, readJobsArray.Length, changedVariables, groupTag);
						}

						foreach (var updateSubscription in actCustomWorkerItems.Where(o => o.Type == CustomWorkerItempType.SubscriptionCreated || o.Type == CustomWorkerItempType.SubscriptionRemoved))
						{
							if (updateSubscription.Type == CustomWorkerItempType.SubscriptionCreated)
							{
								for (var i = 0; i < updateSubscription.NodeTuples.Count; i++)
								{
									var (node, path, pathTag, valueType) = updateSubscription.NodeTuples[i];
									var (pollInterval, updateOnPropertyChanged) = updateSubscription.NodeSubscriptionTuples[i];
									// A null poll interval defaults to 500 ms. Dictionary.Add
									// throws if the node is already subscribed.
									subscribedNodes.Add(node, new SubscriptionParameter(path, pathTag, valueType, pollInterval ?? 500, updateOnPropertyChanged));
								}
							}
							else
							{
								foreach (var (node, _, _, _) in updateSubscription.NodeTuples)
								{
									// Removing a node that is not subscribed does nothing.
									subscribedNodes.Remove(node);
								}
							}
						}

						foreach (var customItem in actCustomWorkerItems.Where(o => o.Type == CustomWorkerItempType.CustomWorkerItem))
						{
							HandleCustomWorkerItem(connectionState, customItem.Tag);
						}

						// Leaves only after everything queued before the close item has been
						// handled.
						if (closeConnection)
						{
							break;
						}
					}
				}
			}
			finally
			{
				// Runs on a normal close and also when an exception escapes the loop.
				CloseConnection(connectionState);
			}
		}

		/// <summary>
		/// Keeps a value if its node is still registered, or if the node's current value is the
		/// very object recorded as LastKnownValue, meaning nobody changed it after unregistration.
		/// Each kept value is recorded as LastWrittenValue.
		/// </summary>
		private List<CodabixWriteNodeValueTuple> FilterChangedCodabixValueTuples(IEnumerable<CodabixWriteNodeValueTuple> codabixValueTuples)
		{
			// Skip values of unregistered nodes whose value was changed in the meantime
			var changedCodabixValueTuple = new List<CodabixWriteNodeValueTuple>();
			lock (_nodeStateMap)
			{
				foreach (var codabixValueTuple in codabixValueTuples)
				{
					// Creates state on demand. A node that was never registered is therefore kept
					// only while its value is null.
					var nodeState = _nodeStateMap.GetValue(codabixValueTuple.Node, _ => new NodeState());
					if (nodeState.IsRegistered || ReferenceEquals(codabixValueTuple.Node.Value, nodeState.LastKnownValue))
					{
						nodeState.LastWrittenValue = codabixValueTuple.Value;
						changedCodabixValueTuple.Add(codabixValueTuple);
					}
				}
			}
			return changedCodabixValueTuple;
		}

		private void WriteReadValuesToCodabix(IEnumerable<CodabixWriteNodeValueTuple> codabixValueTuples, ICodabixNodeService nodeService, ICodabixNodeLock nodeLock)
		{
			var handled = false;
			// Records the values this write produced for unregistered nodes, so a later reference
			// comparison in the filter still matches them.
			void handleNodeChanges(ICodabixNodeService sender, CodabixNodeChangeCompletedEventArgs eventArgs)
			{
				if (handled)
				{
					return;
				}
				// Only the first completion notification raised during this write is handled.
				handled = true;
				lock (_nodeStateMap)
				{
					foreach (var changeEvent in eventArgs.Changes.OfType<CodabixNodeValueChange>())
					{
						if (_nodeStateMap.TryGetValue(changeEvent.Node, out NodeState nodeState) && !nodeState.IsRegistered)
						{
							nodeState.LastKnownValue = changeEvent.NewValue;
						}
					}
				}
			}

			// The handler is attached only for the duration of this write and is removed in
			// finally, even if the write throws.
			nodeService.NodeChangeCompleted += handleNodeChanges;
			try
			{
				nodeLock.WriteNodeValuesScheduled(codabixValueTuples, CodabixWriteNodeValueMode.ThrowOnError);
			}
			finally
			{
				nodeService.NodeChangeCompleted -= handleNodeChanges;
			}
		}
		private void OnChannelVariablesChangedRecursive(object sender, NotifyCollectionChangedEventArgs eventArgs)
		{
			// Takes the entity lock before the map lock, the same order used in Start and
			// PrepareStop. Only Add and Remove actions are acted on.
			using (_entityService.LockWrite())
			{
				lock (_nodeStateMap)
				{
					if (eventArgs.Action == NotifyCollectionChangedAction.Add)
					{
						var newNodes = new List<TVariable>();
						foreach (TVariable addedVariable in eventArgs.NewItems)
						{
							newNodes.Add(addedVariable);
						}
						RegisterNodes(newNodes);
					}
					else if (eventArgs.Action == NotifyCollectionChangedAction.Remove)
					{
						var deletedNodes = new List<TVariable>();
						foreach (TVariable removedVariable in eventArgs.OldItems)
						{
							deletedNodes.Add(removedVariable);
						}
						UnregisterNodes(deletedNodes);
					}
				}
			}
		}
		private void OnChannelVariablesPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
		{
		}

		/// <summary>
		/// Non-folder nodes are marked registered and receive this worker's reader and writer.
		/// Every variable, including one without a node or with a folder node, is then passed on to
		/// RegisterNodes itself.
		/// </summary>
		private void RegisterNodes(IEnumerable<TVariable> variables)
		{
			TVariable variable = null;
			ICodabixNode codabixNode = null;
			foreach (TVariable element in variables)
			{
				variable = element;
				codabixNode = variable.Binding.Node;
				if (codabixNode != null)
				{
					if (!codabixNode.Type.IsFolderNode())
					{
						var nodeState = _nodeStateMap.GetValue(codabixNode, _ => new NodeState());
						nodeState.IsRegistered = true;
						// Cleared because LastKnownValue matters only while a node is
						// unregistered.
						nodeState.LastKnownValue = null;
						RegisterVariable(variable);

						// Register for read and write
						codabixNode.RegisterReader(_nodeReader, 100);
						codabixNode.RegisterWriter(_nodeWriter, 100);
					}
				}
				RegisterNodes(variable);
			}
		}
		/// <summary>
		/// Mirrors RegisterNodes. The node's current value is kept as LastKnownValue, so device
		/// results arriving later are applied only if that value is still unchanged.
		/// </summary>
		private void UnregisterNodes(IEnumerable<TVariable> variables)
		{
			TVariable variable = null;
			ICodabixNode codabixNode = null;
			foreach (TVariable element in variables)
			{
				variable = element;
				codabixNode = variable.Binding.Node;
				if (codabixNode != null)
				{
					if (!codabixNode.Type.IsFolderNode())
					{
						if (_nodeStateMap.TryGetValue(codabixNode, out NodeState nodeState))
						{
							nodeState.IsRegistered = false;
							nodeState.LastKnownValue = codabixNode.Value;
						}
						codabixNode.UnregisterReader(_nodeReader, 100);
						codabixNode.UnregisterWriter(_nodeWriter, 100);
						UnregisterVariable(variable);
					}
				}
				UnregisterNodes(variable);
			}
		}

		/// <summary>
		/// A null exception gives Good with no text; otherwise the status is Bad with the exception
		/// message.
		/// </summary>
		private static CodabixNodeValueStatus ConvertExceptionToCodabixNodeValueStatus(Exception exception)
		{
			return exception != null
				? new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, exception.Message)
				: new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null);
		}

		/// <summary>
		/// Turns a read or connection error into a null value with Bad status for every node, and
		/// returns all of them in input order. Only nodes without a previous value, or whose
		/// previous value differs, are written, so a repeated poll does not rewrite the same error.
		/// </summary>
		private List<CodabixNodeValue> HandleConnectionErrorForSubscriptions(Exception connectionError, IEnumerable<ValueTuple<ICodabixNode, CodabixNodeValue>> changedNodeValues)
		{
			var changedNodes = new List<CodabixWriteNodeValueTuple>();
			List<CodabixNodeValue> changedNodeValues2 = new List<CodabixNodeValue>();
			using (var nodeLock = _entityService.LockWrite())
			{
				foreach (var (node, currentValue) in changedNodeValues)
				{
					var codabixNodeValue = new CodabixNodeValue(null, ConvertExceptionToCodabixNodeValueStatus(connectionError));
					changedNodeValues2.Add(codabixNodeValue);
					if (currentValue is null || !SubscriptionNodeValueEquals(codabixNodeValue, currentValue))
					{
						changedNodes.Add(new CodabixWriteNodeValueTuple(node, codabixNodeValue, null, default, default));
					}
				}
				changedNodes = FilterChangedCodabixValueTuples(changedNodes);
				try
				{
					WriteReadValuesToCodabix(changedNodes, _entityService.NodeService, nodeLock);
				}
				catch (Exception exception) when (exception.CanCatch())
				{
					HandleCodabixWriteException(changedNodes, _entityService.NodeService, nodeLock, exception);
				}
			}
			return changedNodeValues2;
		}

		/// <summary>
		/// Reads from the device outside the entity lock and writes the results inside it. A known
		/// connection error skips the device read, and the error becomes a status on each node.
		/// </summary>
		private void ReadValuesFromDeviceAndWriteToCodabix(IReadOnlyList<ValueTuple<ICodabixNode, object, object, CodabixType, CodabixNodeValue>> codabixNodes, object actionTag, IEnumerable<Action> completedActions, ConnectionState connectionState)
		{
			IReadOnlyList<CodabixWriteNodeValueTuple> writeValues = null;
			var error = connectionState.ConnectionErrorState;
			if (error == null)
			{
				try
				{
					writeValues = ReadValuesFromDevice(connectionState, codabixNodes, actionTag);
				}
				catch (Exception exception) when (exception.CanCatch())
				{
					error = exception;
				}
			}

			using (_entityService.LockWrite())
			{
				if (error == null)
				{
					WriteReadValuesToCodabix(writeValues);
				}
				else
				{
					HandleConnectionErrorForSubscriptions(error, codabixNodes.Select(o => (o.Item1, o.Item5)));
				}
				// Callbacks run after the write and still under the lock, so a completed read task
				// finds its values already in Codabix.
				if (completedActions != null)
				{
					foreach (var action in completedActions)
					{
						action();
					}
				}
			}
		}

		/// <summary>
		/// Polling state for one subscribed node, owned by the worker thread.
		/// </summary>
		private sealed class SubscriptionParameter
		{
			public SubscriptionParameter(object path, object pathTag, CodabixType valueType, int pollInterval, bool updateOnPropertyChanged)
			{
				Path = path;
				PathTag = pathTag;
				ValueType = valueType;
				PollInterval = pollInterval;
				UpdateOnPropertyChanged = updateOnPropertyChanged;
			}

			public object Path { get; }
			public object PathTag { get; }
			public CodabixType ValueType { get; }
			public int PollInterval { get; }
			public bool UpdateOnPropertyChanged { get; }
			/// <summary>
			/// Milliseconds until the next poll; it starts at 0, so the node is due at once.
			/// </summary>
			public int RemainingMillisecondsUntilNextPoll { get; set; }
			/// <summary>
			/// False until the first poll, which is always sent with no previous value.
			/// </summary>
			public bool ValueProcessed { get; set; }
		}

		/// <summary>
		/// IsRegistered tells whether this worker still serves the node. LastWrittenValue is the
		/// last value this worker put into Codabix, and LastKnownValue is the node value seen at
		/// unregistration or after the worker's own later write.
		/// </summary>
		private sealed class NodeState
		{
			public bool IsRegistered { get; set; }
			public CodabixNodeValue LastWrittenValue { get; set; }
			public CodabixNodeValue LastKnownValue { get; set; }
		}

		private sealed class CustomNodeReader : CodabixNodeReader
		{
			private readonly CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection> _worker;

			public CustomNodeReader(CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection> worker)
			{
				_worker = worker;
			}

			/// <summary>
			/// With processing disabled, it returns a completed task without reading. Otherwise the
			/// task completes once the worker has written the values, or at once if the worker has
			/// already stopped.
			/// </summary>
			public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> codabixNodes)
			{
				if (!_worker._canProcessReadsAndWrites)
				{
					return Task.CompletedTask;
				}
				_worker.HandleBeforeNodeReaderWriterAction();
				var actionTag = _worker.GetReadWriteNodeActionTag();
				var nodeTuples = codabixNodes.Select(node => (node, (object)node.Path, _worker.GetNodePathTag(node), node.ValueType)).ToList();
				var task = new TaskCompletionSource();
				var workerItem = new CustomWorkerItem(CustomWorkerItempType.Read);
				workerItem.CompletedAction = task.SetResult;
				workerItem.NodeTuples = nodeTuples;
				workerItem.NodeTag = actionTag;
				_worker.EnqueueJob(workerItem);
				return task.Task;
			}
			/// <summary>
			/// The node list and the interval list are built in the same order; the worker pairs
			/// them by index.
			/// </summary>
			public override void SubscriptionCreated(IEnumerable<(ICodabixNode, int?, bool)> subscriptions)
			{
				if (!_worker._canProcessReadsAndWrites)
				{
					return;
				}
				_worker.HandleBeforeNodeReaderWriterAction();
				var nodes = subscriptions.Select(node => (node.Item1, (object)node.Item1.Path, _worker.GetNodePathTag(node.Item1), node.Item1.ValueType)).ToList();
				var pollIntervals = subscriptions.Select(node => (node.Item2, node.Item3)).ToList();
				_worker.EnqueueJob(
					new CustomWorkerItem(CustomWorkerItempType.SubscriptionCreated)
					{
						NodeTuples = nodes,
						NodeSubscriptionTuples = pollIntervals
					}
				);
			}
			public override void SubscriptionRemoved(IEnumerable<ICodabixNode> nodes)
			{
				if (!_worker._canProcessReadsAndWrites)
				{
					return;
				}
				_worker.HandleBeforeNodeReaderWriterAction();
				var codabixNodes = nodes.Select(node => (node, (object)node.Path, _worker.GetNodePathTag(node), node.ValueType)).ToList();
				var workerItem = new CustomWorkerItem(CustomWorkerItempType.SubscriptionRemoved);
				workerItem.NodeTuples = codabixNodes;
				_worker.EnqueueJob(workerItem);
			}
		}

		private sealed class CustomNodeWriter : CodabixNodeWriter
		{
			private readonly CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection> _worker;

			public CustomNodeWriter(CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection> worker)
			{
				_worker = worker;
			}
			/// <summary>
			/// Declines every node while processing is disabled; WriteValuesAsync does not check
			/// the flag again.
			/// </summary>
			public override IReadOnlyList<bool> SelectNodesToHandle(IReadOnlyList<ICodabixNode> nodes)
			{
				// Handle no writes if the worker cannot process reads and writes.
				if (!_worker._canProcessReadsAndWrites)
				{
					return nodes.SelectList<ICodabixNode, bool>(_ => false);
				}
				return base.SelectNodesToHandle(nodes);
			}
			/// <summary>
			/// The task completes with one status per value from the device write, or with null if
			/// the worker has already stopped.
			/// </summary>
			public override Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> codabixValueTuples)
			{
				_worker.HandleBeforeNodeReaderWriterAction();
				var actionTag1 = _worker.GetReadWriteNodeActionTag();
				var writtenValues = codabixValueTuples.Select(writeNodeValueTuple => (writeNodeValueTuple.Node, (object)writeNodeValueTuple.Node.Path, _worker.GetNodePathTag(writeNodeValueTuple.Node), writeNodeValueTuple.Value, (object)writeNodeValueTuple.Source)).ToList();
				var task = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();
				var workerItem = new CustomWorkerItem(CustomWorkerItempType.Write);
				workerItem.CodabixValueTuples = writtenValues;
				workerItem.WriteCompletedAction = (o) => task.SetResult(o);
				workerItem.NodeTag = actionTag1;

				_worker.EnqueueJob(workerItem);
				return task.Task;
			}
		}

		private enum CustomWorkerItempType
		{
			Read,
			Write,
			SubscriptionCreated,
			SubscriptionRemoved,
			CustomWorkerItem,
			ConnectionClose
		}

		/// <summary>
		/// A value type, so list entries are copies. _data holds NodeTuples, CodabixValueTuples or
		/// Tag depending on Type, and the typed getters return null for the other kinds, as the two
		/// callback accessors do.
		/// </summary>
		private struct CustomWorkerItem
		{
			private object _data;
			private Delegate _completedAction;

			public CustomWorkerItem(CustomWorkerItempType itemType)
			{
				Type = itemType;
				_data = null;
				_completedAction = null;
				NodeSubscriptionTuples = null;
				NodeTag = null;
			}

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public CustomWorkerItempType Type { get; }

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public IReadOnlyList<ValueTuple<ICodabixNode, object, object, CodabixType>> NodeTuples
			{
				get => _data as IReadOnlyList<ValueTuple<ICodabixNode, object, object, CodabixType>>;
				set => _data = value;
			}

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public IReadOnlyList<ValueTuple<ICodabixNode, object, object, CodabixNodeValue, object>> CodabixValueTuples
			{
				get => _data as IReadOnlyList<ValueTuple<ICodabixNode, object, object, CodabixNodeValue, object>>;
				set => _data = value;
			}

			public Action CompletedAction
			{
				get => _completedAction as Action;
				set => _completedAction = value;
			}

			public Action<IReadOnlyList<CodabixNodeValueStatus?>> WriteCompletedAction
			{
				get => _completedAction as Action<IReadOnlyList<CodabixNodeValueStatus?>>;
				set => _completedAction = value;
			}

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public IReadOnlyList<ValueTuple<int?, bool>> NodeSubscriptionTuples { get; set; }

			public object NodeTag { get; set; }

			public object Tag
			{
				get => _data;
				set => _data = value;
			}
		}

		/// <summary>
		/// A non-null ConnectionErrorState makes reads skip the device and mark the nodes with a
		/// Bad status built from that error.
		/// </summary>
		protected class ConnectionState
		{
			public Exception ConnectionErrorState { get; set; }
			public object Tag { get; set; }
		}
	}
}
