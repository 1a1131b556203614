namespace Lorvirix;

/// <summary>
/// Provides extension methods for <see cref="Exception"/>.
/// </summary>
public static class ExceptionExtensions
{
    /// <summary>
    /// Determines whether an exception can be caught without jeopardizing the stability of the process.
    /// </summary>
    /// <param name="exception">The thrown exception.</param>
    /// <returns><see langword="true"/> if the exception can be caught; otherwise <see langword="false"/>.</returns>
    public static bool CanCatch(this Exception exception)
    {
        // FailFast ends the process at once without running finally blocks; every other exception
        // is reported as catchable.
        if (exception is OutOfMemoryException)
            Environment.FailFast(exception.Message, exception);

        return true;
    }
}
