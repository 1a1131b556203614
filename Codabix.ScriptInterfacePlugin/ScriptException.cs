/*
 * Exception that keeps a script error value alongside its message, stored in a private field.
 */
using System;

internal sealed class ScriptException : Exception
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly object value;

    public ScriptException(string message, object errorValue)
       : base(message)
    {
        value = errorValue;
    }
}
