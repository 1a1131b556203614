/*
 * Observer-based dataflow end that takes data by Write or WriteAsync, each returning a bool, and
 * ends by Complete or Fault.
 */
using System;
using System.Threading.Tasks;

namespace Codabix.ComponentModel.Dataflow
{
    public interface ICodabixDataTargetOwner<T>
    {
        ICodabixDataTarget<T> Target { get; }
    }

    public interface ICodabixDataTarget<T> : IObserver<T>
    {
        Task Completion { get; }

        void Complete();
        void Fault(Exception exception);
        bool Write(T data);
        Task<bool> WriteAsync(T data);
    }
}
