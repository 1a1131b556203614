/*
 * Exception for failed Melsec communication that keeps an error code together with the numeric
 * last-error and socket-error values. Its constructor is private.
 */
using System;
using System.Diagnostics;

internal sealed partial class ProtocolException : Exception
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ErrorCode errorCode;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int lastErrorCode;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int socketError;

    private ProtocolException(string message, ErrorCode errorCode, int lastErrorCode, int socketError)
        : base(message)
    {
        this.errorCode = errorCode;
        this.lastErrorCode = lastErrorCode;
        this.socketError = socketError;
    }
}
