using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks.Dataflow;

using Lorvirix;

namespace Codabix.ComponentModel.Dataflow;

/// <summary>
/// Represents a host that constructs data for dataflows.
/// </summary>
/// <typeparam name="T">The type of data that is created by the host.</typeparam>
public abstract class CodabixDataProducer<T> : ICodabixDataProducer<T>, ICodabixDataSourceOwner<T>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ICodabixDataSource<T>? source;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private CancellationToken cancellationToken;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private CodabixDataContext context = null!;

	/// <summary>
	/// Offers data to the dataflow.
	/// </summary>
	/// <param name="data">The data to offer.</param>
	/// <returns><see langword="true"/> if the dataflow accepted the data; otherwise, <see langword="false"/>.</returns>
	protected internal abstract bool Offer(T data);

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	ICodabixDataSource<T>? ICodabixDataSourceOwner<T>.Source
	{
		get => source;
	}

	/// <summary>
	/// Gets whether the cancellation token passed to <see cref="CodabixDataProducer{T}.RunAsync(CodabixDataContext, IEnumerable{ICodabixDataConsumer{T}}, CancellationToken)"/> is canceled.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the cancellation token passed to <see cref="CodabixDataProducer{T}.RunAsync(CodabixDataContext, IEnumerable{ICodabixDataConsumer{T}}, CancellationToken)"/> is canceled; otherwise, <see langword="false"/>.
	/// </value>
	protected bool Cancel
	{
		get => CancelToken.IsCancellationRequested;
	}

	/// <summary>
	/// Gets cancellation token that passed to <see cref="CodabixDataProducer{T}.RunAsync(CodabixDataContext, IEnumerable{ICodabixDataConsumer{T}}, CancellationToken)"/>.
	/// </summary>
	/// <value>
	/// The cancellation token that passed to <see cref="CodabixDataProducer{T}.RunAsync(CodabixDataContext, IEnumerable{ICodabixDataConsumer{T}}, CancellationToken)"/>.
	/// </value>
	protected CancellationToken CancelToken
	{
		get => cancellationToken;
	}

	private void SetCancellationToken(CancellationToken token)
	{
		cancellationToken = token;
	}

	protected CodabixDataContext Context
	{
		get => context;
		private set => context = value;
	}

	public T Provide()
	{
		InvokeGuard();

		return source!.Read();
	}

	public Task<T> ProvideAsync()
	{
		InvokeGuard();

		return source!.ReadAsync();
	}

	/// <inheritdoc cref="ICodabixDataProducer{T}.RunAsync(CodabixDataContext, IEnumerable{ICodabixDataConsumer{T}}, CancellationToken)"/>
	/// <exception cref="ArgumentNullException">
	/// <paramref name="context"/> is <see langword="null"/>.
	/// - or -
	/// <paramref name="consumers"/> is <see langword="null"/>.
	/// </exception>
	public async Task RunAsync(CodabixDataContext context, IEnumerable<ICodabixDataConsumer<T>> consumers, CancellationToken token)
	{
		Guard.DenyNull(context);
		Guard.DenyNull(consumers);

		if (source is not null)
		{
			return;
		}

		Context = context;
		SetCancellationToken(token);

		source = CreateSource(token) ?? new CodabixDataSource<T>(new BufferBlock<T>(new DataflowBlockOptions { CancellationToken = token }));

		Task dataflowCompletion = source.Completion;
		Task? runCoreTask = null;

		List<IDisposable> disposables = [];

		try
		{
			foreach (ICodabixDataConsumer<T>? consumer in consumers)
			{
				if (consumer is not null)
				{
					disposables.Add(source.LinkTo(consumer.Target));
				}
			}

			runCoreTask = RunCoreAsync(context, token);

			await Task.WhenAny(runCoreTask, dataflowCompletion).ConfigureAwait(false);

			if (runCoreTask.IsFaulted)
			{
				Fault(runCoreTask.Exception!.GetBaseException());
			}
			else
			{
				Complete();
			}
		}
		catch (Exception exception)
		{
			Fault(exception);
		}
		finally
		{
			try
			{
				await dataflowCompletion.ConfigureAwait(false);
			}
			catch
			{
			}

			foreach (IDisposable? disposable in disposables)
			{
				disposable?.Dispose();
			}

			source = null;
		}

		if (runCoreTask is not null)
		{
			try
			{
				await runCoreTask.ConfigureAwait(false);
			}
			catch
			{
			}
		}

		try
		{
			await dataflowCompletion.ConfigureAwait(false);
		}
		catch (TaskCanceledException)
		{
		}
	}

	/// <summary>
	/// Marks the dataflow source completed.
	/// </summary>
	/// <exception cref="InvalidOperationException">
	/// Called before the data flow is awakened.
	/// </exception>
	protected void Complete()
	{
		InvokeGuard();

		source!.Complete();
	}

	/// <summary>
	/// Creates a data flow source to be used by this producer.
	/// </summary>
	/// <param name="token">A <see cref="CancellationToken"/> passed to <see cref="RunAsync(CodabixDataContext, IEnumerable{ICodabixDataConsumer{T}}, CancellationToken)"/>.</param>
	/// <returns>A dataflow source for producer. If the return value is null, <see cref="CodabixDataSource{T}"/> will be created.</returns>
	protected virtual ICodabixDataSource<T>? CreateSource(CancellationToken token)
	{
		return null;
	}

	/// <summary>
	/// Creates a task that terminates after milliseconds have elapsed.
	/// </summary>
	/// <param name="milliseconds">The number of milliseconds to wait before completing task.</param>
	/// <returns>A <see cref="Task"/> that represents the time delay.</returns>
	protected async Task DelayAsync(int milliseconds)
	{
		try
		{
			await Task.Delay(milliseconds, CancelToken).ConfigureAwait(false);
		}
		catch (OperationCanceledException)
		{
		}
	}

	/// <summary>
	/// Mark the dataflow to faulted state.
	/// </summary>
	/// <param name="exception">The <see cref="Exception"/> that is caused the termination of this producer.</param>
	/// <exception cref="InvalidOperationException">
	/// Called before the data flow is awakened.
	/// </exception>
	protected void Fault(Exception exception)
	{
		InvokeGuard();

		source!.Fault(exception);
	}

	/// <summary>
	/// Performs the provider defined work asynchronously.
	/// The dataflow source completed when the return task has completed or the dataflow has been completed.
	/// </summary>
	/// <param name="context"><inheritdoc cref="RunAsync(CodabixDataContext, IEnumerable{ICodabixDataConsumer{T}}, CancellationToken)" path="/param[@name='context']"/></param>
	/// <param name="token"><inheritdoc cref="RunAsync(CodabixDataContext, IEnumerable{ICodabixDataConsumer{T}}, CancellationToken)" path="/param[@name='token']"/></param>
	/// <returns>A task that represents the asynchronous operations.</returns>
	protected virtual async Task RunCoreAsync(CodabixDataContext context, CancellationToken token)
	{
		TaskCompletionSource<bool> tcs = new();

		using (CancellationTokenRegistration registration = token.Register(() => tcs.TrySetResult(true)))
		{
			if (token.IsCancellationRequested)
			{
				tcs.TrySetResult(true);
			}

			await tcs.Task.ConfigureAwait(false);
		}
	}

	private void InvokeGuard()
	{
		if (source is null)
		{
			throw new InvalidOperationException("Can't call this method before wakeup the data source.");
		}
	}
}
