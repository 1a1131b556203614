/*
 * ASP.NET Core middleware that writes two debug log entries, one for the request and one for the
 * response, after the rest of the pipeline has run. Each entry is built as a block of lines ending
 * in Environment.NewLine and then passed to LogMessage. LogMessage writes the entry only while
 * IDiagnosticsSettings.LoggingEnabled is true. Both entries start with the connection's remote
 * address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Codabix.Logging;
using Codabix.Web;
using Microsoft.AspNetCore.Http;
using System.Text;
using System.Web;
using Codabix.Web.Settings;

namespace Codabix.Web.Middlewares
{
	using Environment = System.Environment; // not the namespace Codabix.Environment

	public class HttpLoggingMiddleware
	{
		private readonly RequestDelegate next;
		private readonly CodabixLogger logger;
		private readonly IDiagnosticsSettings diagnosticsSettings;

		/// <summary>
		/// These are the only request headers that LogRequest writes, in this order, and only when
		/// they are present on the request.
		/// </summary>
		private readonly List<string> skipHeaders = new()
		{
			"Authorization",
			"Cookie",
			"Transfer-Encoding",
			"Connection"
		};

		/// <summary>
		/// Values of these headers are logged as ***, and names match regardless of case. A header
		/// in skipHeaders that is missing here would be logged with its full value.
		/// </summary>
		private readonly HashSet<string> redactedHeaders = new(StringComparer.OrdinalIgnoreCase)
		{
			"Authorization",
			"Cookie"
		};
		
		public HttpLoggingMiddleware(
			RequestDelegate next,
			CodabixLogger logger, IDiagnosticsSettings diagnosticsSettings)
		{
			this.next = next;
			this.diagnosticsSettings = diagnosticsSettings;
			this.logger = logger;
		}

		public async Task Invoke(HttpContext context)
		{
			// The next middleware runs first, so the entries appear only after handling has
			// finished and show the final status code and content type. If next throws, neither
			// entry is written.
			await next.Invoke(context);

			LogRequest(context.Request, context.Connection);
			LogResponse(context.Response, context.Connection);
		}
		
		/// <summary>
		/// Writes connection and request-line details, then the selected headers, then Host, as a
		/// single log entry.
		/// </summary>
		private void LogRequest(HttpRequest request, ConnectionInfo connection)
		{
			var sb = new StringBuilder();

			sb.Append("==== Incoming request ====");
			sb.Append(Environment.NewLine);
			sb.Append($"Remote: {connection.RemoteIpAddress}");
			sb.Append(Environment.NewLine);
			sb.Append($"Protocol: {request.Protocol}");
			sb.Append(Environment.NewLine);
			sb.Append($"Method: {request.Method}");
			sb.Append(Environment.NewLine);
			sb.Append($"Scheme: {request.Scheme}");
			sb.Append(Environment.NewLine);
			sb.Append($"PathBase: {request.PathBase}");
			sb.Append(Environment.NewLine);
			sb.Append($"Path: {request.Path}");
			sb.Append(Environment.NewLine);
			// The query string is URL-decoded before logging; for example, ?q=a%2Fb+c is written
			// as ?q=a/b c.
			sb.Append($"QueryString: {HttpUtility.UrlDecode(request.QueryString.ToString())}");
			sb.Append(Environment.NewLine);

			foreach (var headerName in skipHeaders)
			{
				if (request.Headers.TryGetValue(headerName, out var value))
				{
					// StringValues.ToString joins several values of one header with commas.
					var loggedValue = redactedHeaders.Contains(headerName) ? "***" : value.ToString();
					sb.Append($"{headerName}: {loggedValue}{Environment.NewLine}");
				}
			}

			sb.Append($"Host: {request.Host}");
			sb.Append(Environment.NewLine);

			LogMessage(sb.ToString());
		}

		/// <summary>
		/// Reads the status code and content type set by the pipeline. If no content type was set,
		/// the ContentType line is left empty.
		/// </summary>
		private void LogResponse(HttpResponse response, ConnectionInfo connection)
		{
			var sb = new StringBuilder();

			sb.Append("==== Response ====");
			sb.Append(Environment.NewLine);
			sb.Append($"Remote: {connection.RemoteIpAddress}");
			sb.Append(Environment.NewLine);

			sb.Append($"Status code: {response.StatusCode}");
			sb.Append(Environment.NewLine);
			sb.Append($"ContentType: {response.ContentType}");
			sb.Append(Environment.NewLine);
			LogMessage(sb.ToString());
		}
		
		private void LogMessage(string message)
		{
			// The entry texts are built whether or not logging is enabled; this check only decides
			// whether they are written, at Debug level.
			if (diagnosticsSettings.LoggingEnabled)
			{
				logger.Log(CodabixRuntimeLogCategory.Debug, message);
			}
		}
	}
}
