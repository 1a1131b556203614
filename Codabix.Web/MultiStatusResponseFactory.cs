/*
 * Builds HTTP 207 Multi-Status results as ProblemDetails whose extensions hold the per-item
 * results, the errors and the request's trace id. The first two overloads differ only in the type
 * of the error collection. The third takes the title, detail and errors from a WebBatchResponse's
 * Error and the results from its Result.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Codabix.Web;

public class MultiStatusResponseFactory
{
    public static ObjectResult Create(HttpContext context, string title, string detail, IEnumerable<object> results, List<object> errors)
    {
        var value = new ProblemDetails
        {
            Status = 207,
            Title = title,
            Detail = detail
        };

        // Each key is added exactly once to a fresh ProblemDetails, so Add cannot meet a duplicate
        // key.
        value.Extensions.Add("errors", errors);
        value.Extensions.Add("results", results);
        value.Extensions.Add("traceId", context.TraceIdentifier);
            
        // ObjectResult takes its status code from ProblemDetails.Status when none is set, so the
        // reply is sent as 207.
        return new(value);
    }
    
    public static ObjectResult Create(HttpContext context, string title, string detail, IEnumerable<object> results, IEnumerable<WebError> errors)
    {
        var value = new ProblemDetails
        {
            Status = 207,
            Title = title,
            Detail = detail
        };

        value.Extensions.Add("errors", errors);
        value.Extensions.Add("results", results);
        value.Extensions.Add("traceId", context.TraceIdentifier);
            
        return new(value);
    }
    
    public static ObjectResult Create(HttpContext context, WebBatchResponse response)
    {
        // The response must have its Error set; Error is read here without a null check.
        var error = response.Error;
        return Create(context, error.Title, error.Detail, response.Result, error.Errors);
    }
}
