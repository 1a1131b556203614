/*
 * Observable dataflow end that links to targets, is read by Read or ReadAsync, and ends by
 * Complete or Fault.
 */
using System;
using System.Threading.Tasks;

namespace Codabix.ComponentModel.Dataflow
{
    public interface ICodabixDataSourceOwner<T>
    {
        ICodabixDataSource<T> Source { get; }
    }

    public interface ICodabixDataSource<T> : IObservable<T>
    {
        Task Completion { get; }

        void Complete();
        void Fault(Exception exception);
        IDisposable LinkTo(ICodabixDataTarget<T> target);

        T Read();
        Task<T> ReadAsync();
    }
}
