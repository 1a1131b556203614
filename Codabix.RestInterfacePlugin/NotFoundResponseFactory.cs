/*
 * Builds NotFoundObjectResult values whose body is a problem-details object with status 404,
 * title, detail, any extra extension entries and the request's trace id. The tuple overload
 * collects named parameters into a dictionary nested under a "parameters" extension and then
 * delegates to the dictionary overload.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace Codabix.RestInterfacePlugin
{
    internal static class NotFoundResponseFactory
    {
        public static NotFoundObjectResult Create(HttpContext context, string title, string detail, IDictionary<string, object> extensions = null)
        {
            var problemDetails = new ProblemDetails()
            {
                Status = StatusCodes.Status404NotFound,
                Title = title,
                Detail = detail
            };

            if (extensions is not null)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, object> item in extensions)
                {
                    problemDetails.Extensions.Add(item);
                }
            }

            // Requires a non-null context, and an extensions entry already named "traceId" makes
            // this Add throw.
            problemDetails.Extensions.Add("traceId", context.TraceIdentifier);

            return new NotFoundObjectResult(problemDetails);
        }

        public static NotFoundObjectResult Create(
            HttpContext context,
            string title,
            string detail,
            params (string paramName, object value)[] parameters)
        {
            var parameterDict = new Dictionary<string, object>();
            foreach (var (paramName, value) in parameters)
            {
                // Indexer assignment lets repeated names overwrite, so ("id", 1) and ("id", 2)
                // yield id = 2.
                parameterDict[paramName] = value;
            }

            var extensions = new Dictionary<string, object>
            {
                ["parameters"] = parameterDict
            };

            return Create(context, title, detail, extensions);
        }
    }
}
