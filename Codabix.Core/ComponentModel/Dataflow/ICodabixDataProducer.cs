/*
 * Producer side of a dataflow: owns a source, yields items by Provide or ProvideAsync, and its
 * RunAsync receives the consumers alongside context and cancellation token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Codabix.ComponentModel.Dataflow
{
    public interface ICodabixDataProducer<T> : ICodabixDataSourceOwner<T>
    {
        Task RunAsync(CodabixDataContext context, IEnumerable<ICodabixDataConsumer<T>> consumers, System.Threading.CancellationToken token);

        T Provide();
        Task<T> ProvideAsync();
    }
}
