using System.Collections.Specialized;
using System.IO;
using System.Net;
using Codabix.HttpHandler;

/// <summary>
/// Wraps an HTTP request together with a route path: the constructor rejects a null request or
/// path, RoutePath returns the stored route, and each other request property reads through to the
/// wrapped request on every access, so the wrapper keeps no copy of method, headers, body or
/// connection details. Inner and Route are public readonly fields.
/// </summary>
internal sealed class RouteHttpRequest : ICodabixHttpRouteRequest, ICodabixHttpRequest
{
    public readonly ICodabixHttpRequest Inner;
    public readonly string Route;

    public RouteHttpRequest(ICodabixHttpRequest instance, string path)
    {
        Lorvirix.Guard.DenyNull(instance, nameof(instance), false);
        Lorvirix.Guard.DenyNull(path, nameof(path), false);

        this.Inner = instance;
        this.Route = path;
    }

    public string RoutePath => this.Route;

    public string HttpMethod => this.Inner.HttpMethod;
    public string Path => this.Inner.Path;
    public NameValueCollection QueryString => this.Inner.QueryString;
    public string QueryStringRaw => this.Inner.QueryStringRaw;
    public NameValueCollection Headers => this.Inner.Headers;
    public Stream Body => this.Inner.Body;
    public string ContentType => this.Inner.ContentType;
    public bool IsHttps => this.Inner.IsHttps;
    public IPAddress RemoteAddress => this.Inner.RemoteAddress;
    public string ServerHost => this.Inner.ServerHost;
    public int ServerPort => this.Inner.ServerPort;
}
