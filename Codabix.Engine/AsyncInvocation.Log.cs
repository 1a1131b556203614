using System;

internal static partial class AsyncInvocation
{
    /// <summary>
    /// Logs an exception of an asynchronous handler (exception filter: returns <see langword="false"/>, the exception passes on).
    /// </summary>
    private static bool OnException(Exception ex)
    {
        Codabix.CodabixRuntimeLog.LogError("Asynchronous handler failed: " + ex);

        return false;
    }
}
