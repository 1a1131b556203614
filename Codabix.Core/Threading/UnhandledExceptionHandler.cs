using System;
using System.Threading.Tasks;
using Lorvirix;

namespace Codabix.Threading
{
    /// <summary>Runs asynchronous work whose exceptions would otherwise go unnoticed and reports them to the runtime log.</summary>
    public static class UnhandledExceptionHandler
    {
        /// <summary>Runs <paramref name="function"/>; an exception escaping it is logged as unhandled and rethrown to the awaiter.</summary>
        /// <param name="function">The task function.</param>
        /// <returns>The completion task.</returns>
        public static async Task RunAsync(Func<Task> function)
        {
            try
            {
                await function().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException && ex.CanCatch())
            {
                CodabixRuntimeLog.LogError("Unhandled exception: " + ex);
                throw;
            }
        }
    }
}
