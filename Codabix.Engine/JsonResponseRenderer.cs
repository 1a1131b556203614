/*
 * Writes a JSON object as the body of an HTTP response. The constructor stores an error kind and
 * the object. RenderAsync maps the error kind to a status code, sets the content type and length,
 * writes the compact UTF-8 bytes and then disposes the body stream.
 */
using Codabix;
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Codabix.Engine.HttpHandler;

internal sealed partial class JsonResponseRenderer : ICodabixEngineHttpRenderer
{
    private readonly RenderErrorKind failure;
    private readonly JObject jsonObject;

    public JsonResponseRenderer(RenderErrorKind failure, JObject jsonObject)
    {
        this.failure = failure;
        this.jsonObject = jsonObject;
    }

    public async Task RenderAsync(ICodabixEngineHttpContext context)
    {
        UTF8Encoding encoding = new UTF8Encoding(false);

        var response = context.Response;

        // Only INVALID_ARGUMENT (400) and SERVER_ERROR (500) set a status; any other kind leaves
        // the response's current status code in place.
        switch (failure)
        {
            case RenderErrorKind.INVALID_ARGUMENT:
                response.StatusCode = HttpStatusCode.BadRequest;
                break;
            case RenderErrorKind.SERVER_ERROR:
                response.StatusCode = HttpStatusCode.InternalServerError;
                break;
        }

        response.ContentType = StringTable.GetString2(-1202338540) + encoding.WebName;

        string json = jsonObject.ToString(Newtonsoft.Json.Formatting.None);
        byte[] contentBytes = Encoding.UTF8.GetBytes(json);

        // The length is the byte count, not the character count: a JSON string holding "ä" is one
        // char but two UTF-8 bytes.
        response.ContentLength = contentBytes.Length;

        await using (var outputStream = response.Body)
            await outputStream.WriteAsync(contentBytes);
    }
}
