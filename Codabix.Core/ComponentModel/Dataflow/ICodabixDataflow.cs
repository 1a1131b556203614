/*
 * Runnable dataflow contract taking a shared context and a cancellation token.
 */
using System.Threading.Tasks;

namespace Codabix.ComponentModel.Dataflow
{
    public interface ICodabixDataflow
    {
        Task RunAsync(CodabixDataContext context, System.Threading.CancellationToken token);
    }
}
