using System.Diagnostics;
using System.Threading.Tasks.Dataflow;

using Lorvirix;

namespace Codabix.ComponentModel.Dataflow;

/// <summary>
/// A source block for codabix environment.
/// </summary>
/// <typeparam name="T">The type of data provided by the block to consumers.</typeparam>
public class CodabixDataSource<T> : ICodabixDataSource<T>, IObservable<T>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly IObservable<T> observable;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly ISourceBlock<T> source;

	internal CodabixDataSource(ISourceBlock<T> source)
	{
		Guard.DenyNull(source);

		this.source = source;
		// Built once so every subscriber shares one adapter; items taken by observers are not seen
		// by linked targets or Read, and the reverse.
		observable = DataflowBlock.AsObservable(source);
	}

	public Task Completion => Block.Completion;

	internal ISourceBlock<T> Block => source;

	public void Complete()
	{
		Block.Complete();
	}

	public void Fault(Exception exception)
	{
		Block.Fault(exception);
	}

	/// <summary>
	/// Links the dataflow block to the specified target.
	/// </summary>
	/// <param name="target">The target context.</param>
	/// <returns>
	/// An object that the call to this function.
	/// You can call the <see cref="IDisposable.Dispose()"/> method on this object to stop the flow of information.
	/// </returns>
	public IDisposable LinkTo(CodabixDataTarget<T> target)
	{
		Guard.DenyNull(target);

		// Each item goes to the first linked target that accepts it; disposing the result removes
		// the link.
		return DataflowBlock.LinkTo(Block, target.Block);
	}

	IDisposable ICodabixDataSource<T>.LinkTo(ICodabixDataTarget<T> target)
	{
		Guard.DenyNull(target);

		// Other target types are rejected because linking needs the wrapped block.
		if (target is CodabixDataTarget<T> block)
		{
			return LinkTo(block);
		}

		throw new ArgumentException("The target is not supported by this source.");
	}

	/// <summary>
	/// Receives and removes an item from dataflow block.
	/// </summary>
	/// <returns>Received item.</returns>
	/// <exception cref="System.InvalidOperationException">The block completed without providing an item.</exception>
	public T Read()
	{
		// Blocks the calling thread until an item is available or the block completes empty.
		return DataflowBlock.Receive(Block);
	}

	/// <summary>
	/// Asynchronously receives an item from dataflow block.
	/// </summary>
	/// <returns>
	/// A <see cref="Task{TResult}"/> that represents the asynchronous operation.
	/// The value of result is the received item.
	/// </returns>
	/// <exception cref="System.InvalidOperationException">The block completed without providing an item.</exception>
	public Task<T> ReadAsync()
	{
		return DataflowBlock.ReceiveAsync(Block);
	}

	IDisposable IObservable<T>.Subscribe(IObserver<T> observer) => observable.Subscribe(observer);
}
