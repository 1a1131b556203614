/*
 * Runs a node command by queuing an execute-command request on the owning host and returning a
 * task that the request's completion callback settles. The adapter itself only keeps the host,
 * node and operation it was built with.
 */
using System;
using System.Data.Common;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Codabix;

internal sealed partial class NodeCommandHost
{
	internal sealed partial class NodeCommandAdapter : ICodabixNodeAsyncCommand, ICodabixNodeCommand
	{
		public NodeCommandAdapter(NodeCommandHost host, ICodabixNode node, ExchangeOperation operation)
		{
			this.host = host;
			this.node = node;
			this.operation = operation;
		}

		public Task ExecuteAsync(CodabixNodeCommandContext context)
		{
			// Continuations run asynchronously, so code awaiting the returned task does not run
			// inline on whichever thread completes the request.
			NodeCommandAdapter.CommandState state = new NodeCommandAdapter.CommandState
			{
				Context = context,
				Command = this,
				CompletionSource = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously)
			};
			Action<ExceptionDispatchInfo, DbConnection> callback = new Action<ExceptionDispatchInfo, DbConnection>(state.OnCompleted);
			ExecutionRequest request = new ExecutionRequest(ExecutionMode.ExecuteCommand);
			request.SetCompletionCallback(callback);
			if (!this.host.TryEnqueueOperation(request))
			{
				throw new InvalidOperationException(StringTable.oe(813054814));
			}
			return state.CompletionSource.Task;
		}

		public ICodabixNode node;

		public ExchangeOperation operation;

		public NodeCommandHost host;
	}
}
