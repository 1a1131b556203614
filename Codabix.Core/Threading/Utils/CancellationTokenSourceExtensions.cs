/*
 * Cancels a token source, swallowing the AggregateException thrown when registered callbacks fail.
 */
using System;
using System.Threading;

namespace Codabix.Threading.Utils;

public static class CancellationTokenSourceExtensions
{
	public static void CancelAndIgnoreAggregateException(this CancellationTokenSource cancellationTokenSource)
	{
		try
		{
			cancellationTokenSource.Cancel();
		}
		catch (AggregateException)
		{
		}
	}
}
