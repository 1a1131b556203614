using System.Threading.Tasks.Dataflow;

namespace Codabix.ComponentModel.Dataflow
{
    public partial class CodabixDataTarget<T>
    {
        //
        //--- ctor
        //

        /// <summary>
        /// Creates the default target of a consumer: a buffer that ends when <paramref name="token"/> is canceled
        /// (the counterpart of the default source of <see cref="CodabixDataProducer{T}"/>).
        /// </summary>
        internal CodabixDataTarget(CancellationToken token)
            : this(new BufferBlock<T>(new DataflowBlockOptions { CancellationToken = token }))
        {
        }
    }
}
