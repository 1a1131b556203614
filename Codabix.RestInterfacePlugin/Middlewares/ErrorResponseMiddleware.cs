/*
 * Runs the rest of the pipeline first and, only when it ends with status 401, writes a JSON
 * problem-details body with title "Access Denied", the status and the request's trace id.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Codabix.RestInterfacePlugin.Middlewares
{
    /// <summary>
    /// This middleware maps authentication failures to problem details with some customization
    /// </summary>
    internal class ErrorResponseMiddleware
    {
        /// <summary>
        /// The <see cref="RequestDelegate"/> representing the next middleware in the pipeline.
        /// </summary>
        private readonly RequestDelegate _request;

        public ErrorResponseMiddleware(RequestDelegate RequestDelegate)
        {
            if (RequestDelegate == null)
            {
                throw new System.ArgumentNullException(nameof(RequestDelegate), "Argument cannot be null.");
            }
            this._request = RequestDelegate;
        }

        public async Task InvokeAsync(HttpContext Context)
        {
            // The null check runs before the next middleware is called, and the error body is
            // written only after it returns, so whatever the pipeline already wrote stays in front
            // of it.
            await this._request(Context ?? throw new System.ArgumentNullException("Context", "Argument cannot be null."));

            if (Context.Response.StatusCode == 401)
            {
                WriteErrorResponse(Context, "Access Denied", Context.Response.StatusCode, "Request was -not- authenticated/authorized with valid token.");
            }
        }

        private static void WriteErrorResponse(HttpContext context, string title, int intStatusCode, string detail,
            System.Collections.Generic.IDictionary<string, object> extensions = null)
        {
            // An existing content type from an earlier handler is kept; only an unset or empty one
            // becomes application/problem+json.
            if (string.IsNullOrEmpty(context.Response.ContentType))
            {
                context.Response.ContentType = "application/problem+json";
            }

            var problemDetails = new ProblemDetails()
            {
                Status = intStatusCode,
                Title = title,
                Detail = detail
            };
            // Caller extensions are copied before traceId is added, so a caller entry named
            // "traceId" would make the later Add throw for a duplicate key.
            if (extensions is not null)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, object> item in extensions)
                {
                    problemDetails.Extensions.Add(item);
                }
            }

            if (context is not null)
                problemDetails.Extensions.Add("traceId", context.TraceIdentifier);

            // The object is serialized with default System.Text.Json options and written through a
            // stream view of the response body writer; Flush pushes the buffered text before the
            // writer is disposed.
            using (var streamWriter = new StreamWriter(context.Response.BodyWriter.AsStream()))
            {
                streamWriter.Write(JsonSerializer.Serialize(problemDetails));
                streamWriter.Flush();
            }
        }
    }
}
