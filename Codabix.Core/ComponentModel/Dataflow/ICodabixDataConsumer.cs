/*
 * Consumer side of a dataflow: owns a target and takes data by Consume or ConsumeAsync, each
 * returning a bool.
 */
using System.Threading.Tasks;

namespace Codabix.ComponentModel.Dataflow
{
    public interface ICodabixDataConsumer<T> : ICodabixDataTargetOwner<T>
    {
        Task RunAsync(CodabixDataContext context, System.Threading.CancellationToken token);

        bool Consume(T data);
        Task<bool> ConsumeAsync(T data);
    }
}
