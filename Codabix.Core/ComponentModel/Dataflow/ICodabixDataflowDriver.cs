/*
 * Driver lifecycle with cancellable asynchronous startup and shutdown, and IsReady exposing
 * readiness.
 */
using System.Threading.Tasks;

namespace Codabix.ComponentModel.Dataflow
{
    public interface ICodabixDataflowDriver
    {
        bool IsReady { get; }

        Task StartupAsync(System.Threading.CancellationToken token);
        Task ShutdownAsync(System.Threading.CancellationToken token);
    }
}
