/*
 * Runs an asynchronous delegate and hands each catchable exception to CatchException before the
 * exception propagates with its original stack trace.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Lorvirix;
namespace Lorvirix.Licensing
{
	internal static partial class DelegateManager
	{
		public static async Task InvokeAsync(Func<Task> action)
		{
			try
			{
				await action();
			}
			catch (Exception e) when (e.CanCatch() && DelegateManager.CatchException(e))
			{
				throw;
			}
		}
	}
}
