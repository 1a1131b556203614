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

		public Task ExecuteAsync(CodabixNodeCommandContext _ctx)
		{
			NodeCommandAdapter.CommandState state = new NodeCommandAdapter.CommandState
			{
				mh = _ctx,
				mi = this,
				mj = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously)
			};
			Action<ExceptionDispatchInfo, DbConnection> callback = new Action<ExceptionDispatchInfo, DbConnection>(state.mk);
			ExecutionRequest request = new ExecutionRequest(ExecutionMode.nj);
			request.jg(callback);
			bool flag = this.host.fb(request);
			if (!flag)
			{
				throw new InvalidOperationException(StringTable.oe(813054814));
			}
			return state.mj.Task;
		}

		public ICodabixNode node;

		public ExchangeOperation operation;

		public NodeCommandHost host;
	}
}
