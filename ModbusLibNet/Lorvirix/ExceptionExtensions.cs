/*
 * Terminates the process immediately on OutOfMemoryException and returns true for every other
 * exception.
 */
using System;

namespace Lorvirix;

internal static class ExceptionExtensions
{
    public static bool CanCatch(this Exception ex)
    {
        if (ex is OutOfMemoryException)
            Environment.FailFast(ex.Message, ex);

        return true;
    }
}
