/*
 * Command contract run asynchronously, with a synchronous bridge.
 */
using System.Threading.Tasks;

namespace Codabix
{
    public interface ICodabixNodeAsyncCommand : ICodabixNodeCommand
    {
        Task ExecuteAsync(CodabixNodeCommandContext context);

        /// <summary>
        /// Default Execute blocks on ExecuteAsync with GetAwaiter().GetResult(), rethrowing the
        /// original exception rather than an AggregateException.
        /// </summary>
        void ICodabixNodeCommand.Execute(CodabixNodeCommandContext context) => this.ExecuteAsync(context).GetAwaiter().GetResult();
    }
}
