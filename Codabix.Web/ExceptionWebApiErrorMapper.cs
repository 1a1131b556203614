/*
 * Converts an exception into a WebError, choosing the code and status from the exception type and
 * passing the message and parameters through unchanged.
 */
using System;
using System.Collections.Generic;

namespace Codabix.Web
{
    public static class ExceptionWebApiErrorMapper
    {
        public static WebError Map(Exception ex, params ValueTuple<string, object>[] parameters)
        {
            // Checks run in order, so subclasses match their base: ArgumentNullException yields
            // ARGUMENT and ObjectDisposedException yields INVALID_OPERATION. Any unmatched
            // exception type becomes DEFAULT with status 400.
            return ex is ArgumentException
                ? new WebError("ARGUMENT", 400, ex.Message, parameters)
                : ex is InvalidOperationException
                    ? new WebError("INVALID_OPERATION", 400, ex.Message, parameters)
                    : ex is UnauthorizedAccessException
                        ? new UnauthorizedWebApiError(ex.Message, parameters)
                        : ex is KeyNotFoundException
                            ? new NotFoundWebApiError(ex.Message, parameters)
                            : new WebError("DEFAULT", 400, ex.Message, parameters);
        }
    }
}
