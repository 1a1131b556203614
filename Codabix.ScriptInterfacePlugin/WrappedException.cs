/*
 * Exception that carries another exception in its own field; the base constructor receives neither
 * a message nor an inner exception.
 */
using System;

internal sealed class WrappedException : Exception
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly Exception innerError;

    public WrappedException(Exception exception)
    {
        innerError = exception;
    }
}
