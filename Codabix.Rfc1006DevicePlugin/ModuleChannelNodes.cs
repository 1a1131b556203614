/*
 * Links an RFC1006 channel's connect, receive and close events to Codabix node values and to the
 * channel status. Each ChannelSession callback puts its inputs into a small request object. The
 * request's method runs through CodabixTaskFactory.WrapTaskExecution, takes an update lock from
 * the node service and writes through ChannelSession.WriteNodeValue. The IsOpen flag is set on
 * connect and read and cleared on close, so the close status depends on whether a connect happened
 * first. SlotWriter, SlotError and WriteState collect one status per slot, and the last slot to
 * finish fires the stored completion callback.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.Rfc1006DevicePlugin;
using Codabix.Threading;
using Lorvirix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

#nullable enable
internal sealed partial class ModuleChannelNodes {
	private readonly ICodabixNodeService nodeService;
	private readonly Rfc1006Channel channel;
	private readonly long? nodeId;
	private ICodabixNode? transmitNode;
	private ICodabixNode? receiveNode;
	private ModuleChannelNodes.DelegateNodeWriter? nodeWriter;
	private AsyncMessageWriter? messageWriter;
	/// <summary>
	/// The encoding name comes from the string table and is resolved once, when the type is
	/// initialized.
	/// </summary>
	private static readonly Encoding textEncoding = Encoding.GetEncoding(StringTable.Get(1046595561));
	private static readonly Encoding utf8Encoding = Encoding.UTF8;
	public ModuleChannelNodes(ICodabixNodeService nodeService, Rfc1006Channel channel, long? nodeId = default) {
		this.nodeService = nodeService;
		this.channel = channel;
		this.nodeId = nodeId;
	}

	/// <summary>
	/// Status update failures that pass the CanCatch filter are only logged as a warning, so the
	/// connect and close handlers still go on to their node writes.
	/// </summary>
	private async Task UpdateStatusAsync(int statusValue, string? statusText) {
		try {
			await ((CodabixModuleChannel)this.channel).Status.UpdateAsync(statusValue, statusText);
		}
		catch (Exception ex) when (ex.CanCatch()) {
			CodabixRuntimeLog.LogWarning(StringTable.Get(1046594644) + ex.Message);
		}
	}

	private sealed partial class DelegateNodeWriter : CodabixNodeWriter {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Action<IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>> writeHandler;
		public DelegateNodeWriter(Action<IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>> writeHandler) {
			// A null handler is rejected here.
			Guard.DenyNull((object) writeHandler, StringTable.Get(1046595483), false);
			this.writeHandler = writeHandler;
		}
		/// <summary>
		/// The handler gets completion.OnCompleted as its callback, and the caller waits on
		/// Completion.Task, which stays pending until that source is completed.
		/// </summary>
		public override Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> values) {
			var completion = new DelegateNodeWriter.WriteCompletion();
			completion.Completion = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();
			this.GetWriteHandler().Invoke(values, new Action<IReadOnlyList<CodabixNodeValueStatus?>>(completion.OnCompleted));
			return completion.Completion.Task;
		}
		internal sealed partial class WriteCompletion {
			public TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>> Completion = null!;
		}
	}

	private sealed partial class ChannelSession {
		/// <summary>
		/// Set by HandleConnectedAsync. FaultRequest reads it to choose the close status and then
		/// clears it.
		/// </summary>
		public bool IsOpen;
		public ModuleChannelNodes Owner = null!;
		public Rfc1006DeviceChannelMode Mode;
		public ICodabixNode? Node;
		public Func<Task>? Operation;
		internal async ValueTask OnConnectedAsync() {
			// The delegate is created on the first connect and stored in Operation, so later
			// connects reuse it.
			await CodabixTaskFactory.WrapTaskExecution(this.Operation ?? (this.Operation = new Func<Task>(this.HandleConnectedAsync)), false);
		}
		internal async ValueTask OnDataReceivedAsync(ReadOnlyMemory<byte> payload) {
			// The payload is stored on a request object so the parameterless delegate given to
			// WrapTaskExecution can reach it.
			ModuleChannelNodes.ByteWriteRequest request = new ModuleChannelNodes.ByteWriteRequest();
			request.session = this;
			request.payload = payload;
			await CodabixTaskFactory.WrapTaskExecution(new Func<Task>(request.WriteAsync), false);
		}
		internal async ValueTask OnClosedAsync(Exception? exception) {
			ModuleChannelNodes.FaultRequest request = new ModuleChannelNodes.FaultRequest();
			request.session = this;
			request.exception = exception;
			await CodabixTaskFactory.WrapTaskExecution(new Func<Task>(request.ReportAsync), false);
		}
		internal async Task HandleConnectedAsync() {
			this.IsOpen = true;
			await this.Owner.UpdateStatusAsync(100, StringTable.Get(1046594874));
			using (ICodabixNodeLock nodeLock = await this.Owner.nodeService.EnterLockAsync(CodabixNodeLockMode.Update)) {
				// On connect, a null value is written with a Good status while the update lock is
				// held.
				this.WriteNodeValue(nodeLock, null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, StringTable.Get(1046594829)));
			}
		}
	}
	private sealed class ByteWriteRequest {
		public ReadOnlyMemory<byte> payload;
		public ModuleChannelNodes.ChannelSession session = null!;
		internal async Task WriteAsync() {
			using (ICodabixNodeLock nodeLock = await this.session.Owner.nodeService.EnterLockAsync(CodabixNodeLockMode.Update)) {
				// Received bytes become the node value, with a default status.
				this.session.WriteNodeValue(nodeLock, new ReadOnlyMemory<byte>?(this.payload), default(CodabixNodeValueStatus));
			}
		}
	}
	private sealed class FaultRequest {
		public Exception? exception;
		public ModuleChannelNodes.ChannelSession session = null!;
		internal async Task ReportAsync() {
			int statusValue;
			string statusText;
			// Example: a client that closes before it ever connected reports -1 with the exception
			// message, or fallback text when there is no exception. A server, or a channel that
			// was open, reports 0.
			if (!this.session.IsOpen && this.session.Mode != Rfc1006DeviceChannelMode.Server) {
				statusValue = -1;
				statusText = string.Concat(StringTable.Get(1046594601), this.exception?.Message ?? StringTable.Get(1046594563));
			}
			else {
				statusValue = 0;
				statusText = StringTable.Get(1046594590);
			}
			// The flag is cleared after the status is chosen, so the next close counts as never
			// opened unless a connect comes in between.
			this.session.IsOpen = false;
			await this.session.Owner.UpdateStatusAsync(statusValue, statusText);
			using (ICodabixNodeLock nodeLock = await this.session.Owner.nodeService.EnterLockAsync(CodabixNodeLockMode.Update)) {
				this.session.WriteNodeValue(nodeLock, null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, StringTable.Get(1046594685)));
			}
		}
	}
	private sealed class SlotWriter {
		public int slot;
		public ModuleChannelNodes.WriteState state = null!;
		internal async ValueTask OnCompletedAsync(Exception? exception) {
			ModuleChannelNodes.SlotError error = new ModuleChannelNodes.SlotError();
			error.slot = this;
			error.exception = exception;
			await CodabixTaskFactory.WrapTaskExecution(new Func<Task>(error.StoreAsync), false);
		}
	}
	private sealed class SlotError {
		public Exception? exception;
		public ModuleChannelNodes.SlotWriter slot = null!;
		internal async Task StoreAsync() {
			int count;
			lock (this.slot.state.lockTarget) {
				// The increment and the slot store share one lock, so each completion gets a
				// distinct count. A null exception stores a default status. Otherwise the slot
				// gets Bad with the exception message.
				count = ++this.slot.state.count;
				this.slot.state.statuses[this.slot.slot] = (this.exception == null ? new CodabixNodeValueStatus?(default(CodabixNodeValueStatus)) : new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, this.exception.Message));
			}
			// Example: with expectedCount 3, only the completion whose increment gives 3 takes the
			// node lock and runs the callback.
			if (count == this.slot.state.expectedCount) {
				using (ICodabixNodeLock nodeLock = await this.slot.state.owner.nodeService.EnterLockAsync(CodabixNodeLockMode.Update)) {
					// The callback delegate is created once and stored in cachedCallback. It runs
					// through WrapCallContextChange while the node update lock is held.
					CodabixTaskFactory.WrapCallContextChange(this.slot.state.cachedCallback ?? (this.slot.state.cachedCallback = new Action(this.slot.state.InvokeCompletion)));
				}
			}
		}
	}
	private sealed partial class WriteState {
		public object lockTarget = null!;
		public int count;
		/// <summary>
		/// Holds one status per slot index. SlotError fills it under lockTarget.
		/// </summary>
		public CodabixNodeValueStatus?[] statuses = null!;
		/// <summary>
		/// The number of slot completions needed before completionCallback is triggered.
		/// </summary>
		public int expectedCount;
		public ModuleChannelNodes owner = null!;
		public Action<IReadOnlyList<CodabixNodeValueStatus?>> completionCallback = null!;
		public Action? cachedCallback;
	}
}
#nullable restore
