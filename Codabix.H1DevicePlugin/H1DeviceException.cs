/*
 * An exception that carries a device error code. Its only shown constructor is private, so
 * instances are created inside the class.
 */
using System;
using System.Diagnostics;

internal sealed partial class H1DeviceException : Exception
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DeviceErrorCode errorCode;

    private H1DeviceException(string message, DeviceErrorCode errorCode, Exception innerException = null) : base(message, innerException)
    {
        this.errorCode = errorCode;
    }
}
