using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks.Dataflow;

using Lorvirix;

namespace Codabix.ComponentModel.Dataflow;

/// <summary>
/// Represents a host that provides data to dataflows.
/// </summary>
/// <typeparam name="T">The type of data that is provided by producer.</typeparam>
public abstract class CodabixDataProvider<T> : CodabixDataProducer<T>
{
	/// <summary>
	/// Cancelling the token cancels the buffer, after which it declines every further item.
	/// </summary>
	protected sealed override ICodabixDataSource<T> CreateSource(CancellationToken token) => new CodabixDataSource<T>(new BufferBlock<T>(new DataflowBlockOptions { CancellationToken = token }));

	/// <summary>
	/// False when there is no BufferBlock-backed source, or when the buffer is completed or
	/// cancelled; Post never waits.
	/// </summary>
	protected internal override bool Offer(T data) => (((ICodabixDataSourceOwner<T>)this).Source as CodabixDataSource<T>)?.Block is BufferBlock<T> b && DataflowBlock.Post(b, data);

	/// <summary>
	/// An asynchronous version of <see cref="CodabixDataProvider{T}"/>.
	/// </summary>
	public abstract class Async : CodabixDataProvider<T>
	{
		/// <summary>
		/// Blocks the caller until the send finishes.
		/// </summary>
		protected internal sealed override bool Offer(T data) => OfferAsync(data).GetAwaiter().GetResult();

		/// <summary>
		/// Provide data to dataflow asynchronously.
		/// </summary>
		/// <param name="data">The data to provide.</param>
		/// <returns>
		/// A <see cref="Task{TResult}"/> that represents the asynchronous operation.
		/// Returned boolean value will true if to the dataflow is suceeds receiving the data; otherwise, false.
		/// </returns>
		protected internal Task<bool> OfferAsync(T data) => (((ICodabixDataSourceOwner<T>)this).Source as CodabixDataSource<T>)?.Block is BufferBlock<T> b ? DataflowBlock.SendAsync(b, data) : Task.FromResult(false);
	}
}
