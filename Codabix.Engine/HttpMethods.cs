/// <summary>
/// Names of the HTTP methods the engine's handlers test for.
/// </summary>
internal static class HttpMethods
{
    public const string HttpMethodGet = "GET";
    public const string HttpMethodHead = "HEAD";
    public const string HttpMethodPost = "POST";
    public const string HttpMethodOptions = "OPTIONS";
}
