/*
 * Forwards node session and node lock calls to a single NodeLockSession given at construction, so
 * every read, write, move, delete, subscription, transaction and command call is handled by that
 * session. Properties such as Mode and the schedule flags are read live from the session on each
 * access, so they reflect its current state rather than a snapshot. The wrapper stores the session
 * and a change callback, and disposing it runs the class's Dispose(bool) path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Codabix;

/// <summary>
/// Passes node lock operations on to the underlying lock session.
/// </summary>
internal sealed partial class NodeLockWrapper : ICodabixNodeSession, ICodabixNodeLock, IDisposable {
  /// <summary>
  /// Every member below sends its call and arguments to this session unchanged, so any results,
  /// exceptions and threading rules are the session's own.
  /// </summary>
  readonly NodeLockSession _owner;
  readonly Action _onChangeDelegate;
  readonly StackTrace _deleteLogger;

  bool _isDead;

  /// <summary>
  /// Stores the session and the change callback; every later call reads from or acts through the
  /// session.
  /// </summary>
  public NodeLockWrapper(NodeLockSession owner, int level, Action onChange) {
    this._owner = owner;
    this._onChangeDelegate = onChange;
  }

  public ICodabixNode RootNode => this._owner.GetRootNode();

  public CodabixNodeLockMode Mode => this._owner.Mode;

  /// <summary>
  /// The cast makes the read go through the session's ICodabixNodeLock.CurrentTransaction member,
  /// which is the one this wrapper's interface exposes.
  /// </summary>
  public ICodabixNodeLockTransaction CurrentTransaction => ((ICodabixNodeLock)this._owner).CurrentTransaction;

  public bool ScheduleActionRequired => this._owner.ScheduleActionRequired;

  public bool ScheduleActionRequiredForWritingValues => this._owner.ScheduleActionRequiredForWritingValues;

  /// <summary>
  /// Standard dispose pattern: Dispose(true) marks an explicit dispose, and SuppressFinalize stops
  /// the finalizer running afterwards for this object.
  /// </summary>
  public void Dispose() {
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }

  public CodabixDeleteNodeResult DeleteNode(CodabixNodeQueryIdentifier id) => this._owner.DeleteNode(id);
  public void DeleteType(CodabixType type) => this._owner.DeleteType(type);
  
  public ICodabixNode FindNode(CodabixNodeQueryIdentifier id, CodabixFindNodeOptions options) => this._owner.FindNode(id, options);

  public void MoveNodes(IEnumerable<ICodabixNode> nodes, int level) => this._owner.MoveNodes(nodes, level);
  public void MoveNodes(IEnumerable<ICodabixNode> nodes, ICodabixNode destinationNode) => this._owner.MoveNodes(nodes, destinationNode);

  public IReadOnlyList<CodabixNodeValue> ReadNodeValues(IEnumerable<ICodabixNode> nodes, int? maxSubLevel) => this._owner.ReadNodeValues(nodes, maxSubLevel);
  public Task<IReadOnlyList<CodabixNodeValue>> ReadNodeValuesAsync(IEnumerable<ICodabixNode> nodes, int? maxSubLevel) => this._owner.ReadNodeValuesAsync(nodes, maxSubLevel);

  /// <summary>
  /// Unlike the other members, this one does not map onto a session method of the same name: it
  /// becomes a Session.Execute call at the Transaction access level, and the firstUnschedule flag
  /// is passed along as given.
  /// </summary>
  public void ScheduleAction(Action action, bool firstUnschedule) => this._owner.Execute(action, CodabixNodeLockAccessLevel.Transaction, firstUnschedule);

  public void LinkNode(CodabixNodeQueryIdentifier sourceId, CodabixNodeQueryIdentifier linkId) => this._owner.LinkNode(sourceId, linkId);

  public ICodabixNodeLockTransaction BeginTransaction() => this._owner.BeginTransaction();

  public ICodabixNodeSubscription SubscribeNodes(IEnumerable<ICodabixNode> nodes, int? maxSubLevel, bool waitUntilApplied) => this._owner.SubscribeNodes(nodes, maxSubLevel, waitUntilApplied);
  public void UnsubscribeNodes(ICodabixNodeSubscription subscription) => this._owner.UnsubscribeNodes(subscription);

  public IReadOnlyList<CodabixNodeValueStatus?> WriteNodeValues(IEnumerable<CodabixWriteNodeValueTuple> tuples) => this._owner.WriteNodeValues(tuples);
  public Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteNodeValuesAsync(IEnumerable<CodabixWriteNodeValueTuple> tuples) => this._owner.WriteNodeValuesAsync(tuples);
  public void WriteNodeValuesScheduled(IEnumerable<CodabixWriteNodeValueTuple> tuples, CodabixWriteNodeValueMode mode) => this._owner.WriteNodeValuesScheduled(tuples, mode);

  public void ReadNodeValuesWithCallback(IEnumerable<ICodabixNode> nodes, int? maxSubLevel, CodabixReadValuesCompletedDelegate callback) => this._owner.ReadNodeValuesWithCallback(nodes, maxSubLevel, callback);
  public void WriteNodeValuesWithCallback(IEnumerable<CodabixWriteNodeValueTuple> tuples, CodabixWriteValuesCompletedDelegate callback) => this._owner.WriteNodeValuesWithCallback(tuples, callback);

  /// <summary>
  /// These params overloads let callers pass tuples inline; the array goes to the session's
  /// matching overload, so the results come back in the same shape as the IEnumerable versions.
  /// </summary>
  public IReadOnlyList<CodabixNodeValueStatus?> WriteNodeValues(params CodabixWriteNodeValueTuple[] tuples) => this._owner.WriteNodeValues(tuples);
  public Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteNodeValuesAsync(params CodabixWriteNodeValueTuple[] tuples) => this._owner.WriteNodeValuesAsync(tuples);
  public void WriteNodeValuesScheduled(params CodabixWriteNodeValueTuple[] tuples) => this._owner.WriteNodeValuesScheduled(tuples);

  public void ExecuteNodeCommands(CodabixNodeQueryIdentifier id, IEnumerable<CodabixNodeArgument> inputArguments, IEnumerable<CodabixNodeArgument> outputArguments, Action<Exception> exceptionCallback) => this._owner.ExecuteNodeCommands(id, inputArguments, outputArguments, exceptionCallback);
  public Task ExecuteNodeCommandsAsync(CodabixNodeQueryIdentifier id, IEnumerable<CodabixNodeArgument> inputArguments, IEnumerable<CodabixNodeArgument> outputArguments) => this._owner.ExecuteNodeCommandsAsync(id, inputArguments, outputArguments);
  
  /// <summary>
  /// Returns the session's context object for the requested level; the caller keeps that context
  /// and decides when the level ends.
  /// </summary>
  public CodabixNodeLockAccessLevelContext EnterAccessLevel(CodabixNodeLockAccessLevel level) => this._owner.EnterAccessLevel(level);
}
