/*
 * Awaits a handler with its argument, letting OnException observe a catchable failure inside the
 * filter before the exception propagates unchanged.
 */
using System;
using System.Threading.Tasks;

internal static partial class AsyncInvocation
{
    internal static async Task InvokeAsync<T>(Func<T, Task> handler, T argument)
    {
        try
        {
            await handler(argument);
        }
        catch (Exception ex) when (Lorvirix.ExceptionExtensions.CanCatch(ex) && OnException(ex))
        {
            throw;
        }
    }
}
