/*
 * Writes one node value as an HTTP response body. A missing node, or one with bad status, yields a
 * plain-text error. Blob values are sent as raw bytes with their media type and optional download
 * filename. Any other value is sent as invariant-culture UTF-8 text. Each branch sets
 * ContentLength from the exact byte count and disposes the response body after writing.
 */
using System;
using System.Text;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Codabix;
using Codabix.Engine.HttpHandler;
using Codabix.HttpHandler;
using Lorvirix;

internal sealed class NodeValueHttpRenderer : ICodabixEngineHttpRenderer
{
    private readonly CodabixNodeValue node;
    private readonly string action;

    public NodeValueHttpRenderer(CodabixNodeValue node, string action)
    {
        this.node = node;
        this.action = action;
    }

    public async Task RenderAsync(ICodabixEngineHttpContext context)
    {
        var response = context.Response;

        // The error text depends on action. A null action means a server failure (500); otherwise
        // the route is reported as not found (404) and action is echoed back.
        if (this.node is null || this.node.Status.IsBad())
        {
            var code = new StringBuilder();

            if (this.action is null)
            {
                response.StatusCode = HttpStatusCode.InternalServerError;
                // With status text "timeout" this gives "Something went wrong on server side
                // processing: timeout.". Without a node there is no status detail to add.
                code.AppendLine(this.node is not null ? "Something went wrong on server side processing" + (this.node.Status.StatusText is not null ? ": " + this.node.Status.StatusText : string.Empty) + "." : "Something went wrong on server side ...");
            }
            else
            {
                response.StatusCode = HttpStatusCode.NotFound;
                code.AppendLine("The page at this route does not exist on this server: " + this.action);
            }

            response.ContentType = "text/plain; charset=" + Encoding.UTF8.WebName;
            byte[] buffer = Encoding.UTF8.GetBytes(code.ToString());
            // Set from the UTF-8 byte count, not the character count, because non-ASCII characters
            // take more than one byte.
            response.ContentLength = buffer.Length;
            await using (var output = response.Body)
            {
                await output.WriteAsync(buffer);
            }
        }
        else if (this.node.Value is CodabixBlob blob)
        {
            response.ContentLength = blob.Count;
            if (blob.MediaType is not null)
            {
                response.ContentType = blob.MediaType;
            }
            else
            {
                // A generic binary type, used when the blob carries no media type.
                response.ContentType = "application/octet-stream";
            }

            if (blob.FileName is not null)
            {
                response.SetContentDispositionAttachmentFilename(blob.FileName);
            }

            await using (var output = response.Body)
            {
                await output.WriteAsync(blob.Memory);
            }
        }
        else
        {
            response.ContentType = "text/plain; charset=" + Encoding.UTF8.WebName;

            object value = this.node.Value;
            string output;

            try
            {
                if (value is ICodabixArray asArray)
                {
                    // Each element is quoted and joined with semicolons, so an array of 1 and 2
                    // renders as "[ '1';'2' ]".
                    string content = string.Join(';', asArray.Cast<object>().Select(x => $"'{x}'"));

                    output = $"[ {content} ]";
                }
                else
                {
                    output = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                response.StatusCode = HttpStatusCode.InternalServerError;
                output = "Failed to render value: " + ex.Message;
            }

            byte[] buffer = Encoding.UTF8.GetBytes(output);
            response.ContentLength = buffer.Length;
            await using (var outputStream = response.Body)
            {
                await outputStream.WriteAsync(buffer);
            }
        }
    }
}
