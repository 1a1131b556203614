/*
 * Turns a WebResponse into an ObjectResult. Partial successes go to the multi-status factory, and
 * every other status becomes a ProblemDetails body whose HTTP status code comes from the
 * response's WebError.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Codabix.Web;

public static class WebApiErrorObjectResultFactory
{
    public static ObjectResult Create(HttpContext? context, WebResponse response)
    {
        if(response.Status == WebResponseStatus.PartialSuccess)
        {
            // A response that is not a WebBatchResponse reaches the multi-status factory as null.
            return MultiStatusResponseFactory.Create(context, response as WebBatchResponse);
        }

        var error = response.Error;

        var data = new ProblemDetails
        {
            Status = error.Status,
            Title = error.Title,
            Detail = error.Detail,
        };

        // An empty Parameters dictionary is not null, so it is still emitted as "params".
        if (error.Parameters != null)
        {
            data.Extensions.Add("params", error.Parameters);
        }

        if (context != null)
        {
            data.Extensions.Add("traceId", context.TraceIdentifier);
        }

        if (error.Errors != null && error.Errors.Count() > 0)
        {
            data.Extensions.Add("errors", error.Errors);
        }

        var result = new ObjectResult(data)
        {
            StatusCode = error.Status
        };

        return result;
    }
}
