/*
 * Produces a dataflow's startup tasks: each sink's flow over the shared data context, then the
 * driver's startup task when a driver exists.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Codabix.ComponentModel.Dataflow;

public static partial class CodabixDataflow
{
	private sealed class StartupTaskSource<T, TDataflow> where TDataflow : CodabixDataflow<T>
	{
		internal CodabixDataflow<T>.Sink<TDataflow>[] sinks;

		internal CodabixDataContext dataflow;

		/// <summary>
		/// Lazy iterator, so each task is started only as the sequence is enumerated.
		/// </summary>
		internal IEnumerable<Task> GetStartupTasks(CancellationToken cancellationToken)
		{
			foreach (CodabixDataflow<T>.Sink<TDataflow> sink in sinks)
			{
				yield return sink.Use(dataflow).FlowAsync(cancellationToken);
			}
			Task startupTask = dataflow.Driver?.StartupAsync(cancellationToken);
			if (startupTask != null)
			{
				yield return startupTask;
			}
		}
	}
}
