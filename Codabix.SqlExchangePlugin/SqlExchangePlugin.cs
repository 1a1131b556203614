/*
 * Runs a node command by handing a connection operation to the plugin's queue rather than doing
 * the work inline. The plugin, node and connection provider are given once to the constructor.
 * Each call builds a fresh execution state, wires its completion method to a handler of the
 * execute-command kind, enqueues the handler and returns the state's task.
 */
using System;
using System.Data.Common;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Codabix;

// SQLの管理情報
internal sealed partial class SqlExchangePlugin
{
    // ノードのコマンド
    internal sealed partial class NodeCommand : ICodabixNodeAsyncCommand, ICodabixNodeCommand
    {
        private readonly SqlExchangePlugin exchangePlugin;

        private readonly ICodabixNode node;

        private readonly ConnectionProvider connectionProvider;

        public NodeCommand(SqlExchangePlugin exchangePlugin, ICodabixNode node, ConnectionProvider connectionProvider)
        {
            this.exchangePlugin = exchangePlugin;
            this.node = node;
            this.connectionProvider = connectionProvider;
        }

        // コマンドの非同期実行
        public Task ExecuteAsync(CodabixNodeCommandContext context)
        {
            // The state holds the context, this command and the completion source, so the callback
            // bound to it can reach them later.
            var state = new ExecutionState();
            state.Context = context;
            state.Command = this;
            // This keeps awaiting code from running inline on the thread that completes the
            // source.
            state.CompletionSource = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            var callback = new Action<ExceptionDispatchInfo, DbConnection>(state.OnCompleted);

            var handler = new ConnectionHandler(OperationKind.ExecuteCommand);
            handler.SetCompletionCallback(callback);

            // If the plugin refuses the handler, the caller gets an exception instead of a task.
            if (!exchangePlugin.TryEnqueueOperation(handler))
                throw new InvalidOperationException(StringResolver.GetString(69357346));

            return state.CompletionSource.Task;
        }
    }
}
