/// <summary>
/// Serves one file from disk as an HTTP response through ServeStaticFileAsync, using the transmit
/// buffer size and an optional download file name.
/// </summary>
internal sealed class StaticFileRenderer : Codabix.Engine.HttpHandler.ICodabixEngineHttpRenderer
{
    private readonly string filePath;
    private readonly string downloadFileName;
    private readonly string mimeType;

    public StaticFileRenderer(string filePath, string downloadFileName = null, string mimeType = null)
    {
        this.filePath = filePath; this.downloadFileName = downloadFileName; this.mimeType = mimeType;
    }

    public System.Threading.Tasks.Task RenderAsync(Codabix.Engine.HttpHandler.ICodabixEngineHttpContext context)
    {
        // Without a given MIME type, it is looked up from the lower-cased extension, so ".PNG" and
        // ".png" map alike.
        string contentType = mimeType; if (contentType == null) { Codabix.HttpHandler.CodabixHttpUtilities.TryGetMimeType(System.IO.Path.GetExtension(filePath).ToLowerInvariant(), out contentType); } return Codabix.HttpHandler.CodabixHttpUtilities.ServeStaticFileAsync(context, filePath, Codabix.Common.Constants.TransmitBufferSize, contentType, downloadFileName);
    }
}
